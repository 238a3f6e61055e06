/*
 * Builds in code the value converters and item templates the model picker dialog uses for its
 * resources. The converter factories each return a new instance and share no state. The model
 * chips template draws one row per model: a base-model chip, then a wrapping list of category
 * chips. That list comes from a multi-binding passed through the resource keyed
 * "CategoryChipsConverter", and each resulting item is drawn by the category chip template. The
 * chip toggle button is a standalone control bound to chip text and selection state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Converters;
using StabilityMatrix.Avalonia.Helpers;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Views.Dialogs
{
    /// <summary>
    /// ModelPickerDialog
    /// </summary>
    public partial class ModelPickerDialog : UserControlBase
    {
        /// <summary>
        /// Nothing is cached, so a caller gets a separate converter object on every call.
        /// </summary>
        private static FileUriConverter CreateFileUriConverter() => new();

        private static CategoryChipsConverter CreateCategoryChipsConverter() => new();

        private static FileExistsConverter CreateFileExistsConverter() => new();

        private static FileNotExistsConverter CreateFileNotExistsConverter() => new();

        private static EnumToBooleanConverter CreateEnumToBooleanConverter() => new();

        private static EnumStringConverter CreateEnumStringConverter() => new();

        private static ModelPickerNsfwOverlayVisibilityConverter CreateNsfwOverlayVisibilityConverter() => new();

        private static ObjectEqualsConverter CreateObjectEqualsConverter() => new();

        private FuncDataTemplate<HybridModelFile> CreateModelChipsTemplate()
        {
            return new FuncDataTemplate<HybridModelFile>((_, _) =>
            {
                var panel = new WrapPanel { Orientation = Orientation.Horizontal };

                var baseModelChip = new Border();
                baseModelChip.Classes.Add("tag-chip");
                // The chip is shown only when the base model string is non-empty; the fallback
                // hides it when any step of the path cannot be resolved.
                baseModelChip.Bind(Visual.IsVisibleProperty, new Binding("Local.ConnectedModelInfo.BaseModel")
                {
                    Converter = StringConverters.IsNotNullOrEmpty,
                    FallbackValue = "False"
                });

                var baseModelText = new TextBlock();
                baseModelChip.Child = baseModelText;
                // The empty fallback keeps the text blank rather than showing a binding error when
                // the path cannot be resolved.
                baseModelText.Bind(TextBlock.TextProperty, new Binding("Local.ConnectedModelInfo.BaseModel")
                {
                    FallbackValue = ""
                });
                panel.Children.Add(baseModelChip);

                var categories = new ItemsControl();
                panel.Children.Add(categories);

                // Pairs the model's categories with the chip command taken from the DataContext of
                // the nearest UserControlBase ancestor, so the converter can build chips that act
                // on the dialog's view model. The converter is looked up by key each time the
                // template builds a row, so that key must be reachable from this dialog's
                // resources.
                var chipsBinding = new MultiBinding
                {
                    Converter = (IMultiValueConverter?)this.FindResource("CategoryChipsConverter"),
                    Bindings =
                    {
                        new Binding("Local.Categories") { FallbackValue = null },
                        new Binding("DataContext.CategoryChipCommand")
                        {
                            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                            {
                                AncestorType = typeof(UserControlBase)
                            }
                        }
                    }
                };
                categories.Bind(ItemsControl.ItemsSourceProperty, chipsBinding);

                // Wraps the category chips onto new lines instead of extending the row.
                categories.ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel { Orientation = Orientation.Horizontal });
                categories.ItemTemplate = CreateCategoryChipTemplate();

                return panel;
            });
        }

        /// <summary>
        /// Bindings resolve against each CategoryChip item; binding both the background and the
        /// border to ChipBackground makes the border match the fill.
        /// </summary>
        private static FuncDataTemplate<CategoryChip> CreateCategoryChipTemplate()
        {
            return new FuncDataTemplate<CategoryChip>((_, _) =>
            {
                var chip = new Border();
                chip.Bind(Border.BackgroundProperty, new Binding("ChipBackground"));
                chip.Bind(Border.BorderBrushProperty, new Binding("ChipBackground"));
                chip.Classes.Add("tag-chip");

                var chipText = new TextBlock();
                chip.Child = chipText;
                chipText.Bind(TextBlock.ForegroundProperty, new Binding("ChipForeground"));
                chipText.Bind(TextBlock.TextProperty, new Binding("Text"));

                return chip;
            });
        }

        /// <summary>
        /// The bindings resolve against whatever DataContext the toggle later receives, which must
        /// expose ChipText and IsSelected.
        /// </summary>
        private static ToggleButton CreateChipToggleButton()
        {
            var toggle = new ToggleButton();
            toggle.Bind(ContentControl.ContentProperty, new Binding("ChipText"));
            toggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
            return toggle;
        }
    }
}
