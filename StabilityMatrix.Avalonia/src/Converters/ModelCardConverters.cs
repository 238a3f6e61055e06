using Avalonia.Data.Converters;
using Avalonia.Media;
using FluentIcons.Common;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Converters;

// The model card's badges: opacity on hover, model type colour and icon, base model colour and
// short name, NSFW colour and label.

public class BoolToOpacityConverter() : FuncValueConverter<bool, double>(value => value ? 1 : 0.6);

public class ModelTypeToBrushConverter()
    : FuncValueConverter<SharedFolderType, IBrush>(type => ModelCardColors.Of((int)type));

public class ModelTypeToIconConverter()
    : FuncValueConverter<SharedFolderType, Symbol>(type =>
        type switch
        {
            SharedFolderType.StableDiffusion => Symbol.Cube,
            SharedFolderType.Lora => Symbol.Sparkle,
            SharedFolderType.Embeddings => Symbol.TextFont,
            SharedFolderType.ESRGAN => Symbol.ArrowExpand,
            SharedFolderType.ControlNet or SharedFolderType.T2IAdapter => Symbol.Shapes,
            _ => Symbol.Document,
        }
    );

public class BaseModelTypeToColorConverter()
    : FuncValueConverter<string?, IBrush>(baseModel =>
        baseModel is null ? Brushes.Transparent : ModelCardColors.Of(baseModel.Sum(c => c))
    );

public class BaseModelTypeToStringConverter()
    : FuncValueConverter<string?, string>(baseModel =>
        baseModel switch
        {
            null => "",
            _ when baseModel.StartsWith("SDXL") => "XL",
            _ when baseModel.StartsWith("SD ") => baseModel[3..],
            _ => baseModel[..Math.Min(2, baseModel.Length)],
        }
    );

public class NsfwLevelToColorConverter()
    : FuncValueConverter<bool, IBrush>(nsfw => nsfw ? Brushes.Firebrick : Brushes.Transparent);

public class NsfwLevelToStringConverter() : FuncValueConverter<bool, string>(nsfw => nsfw ? "18+" : "");

internal static class ModelCardColors
{
    private static readonly IBrush[] Palette =
    [
        Brushes.SteelBlue, Brushes.MediumPurple, Brushes.SeaGreen, Brushes.DarkOrange, Brushes.IndianRed,
        Brushes.Teal, Brushes.Goldenrod, Brushes.SlateBlue, Brushes.OliveDrab, Brushes.Gray, Brushes.DimGray,
    ];

    public static IBrush Of(int index) => Palette[index % Palette.Length];
}
