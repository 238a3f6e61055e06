/*
 * Builds the main settings page in code rather than markup. InitializeComponent first stores five
 * converters in the page's Resources, then assembles a scroll viewer holding a language picker, a
 * number-format picker, a list of toggle rows, a separator and a wrapping row of link buttons.
 * Apart from the language list, which is read from the static
 * MainSettingsViewModel.SupportedCultures, each control gets its data through bindings by property
 * name against the inherited data context. The item builders that look up converters by key depend
 * on that registration having already happened.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using StabilityMatrix.Avalonia.Controls;
using Avalonia.Controls.Templates;
using StabilityMatrix.Avalonia.Converters;
using StabilityMatrix.Avalonia.ViewModels.Settings;
using StabilityMatrix.Core.Models.Settings;

namespace StabilityMatrix.Avalonia.Views.Settings;

public partial class MainSettingsPage : UserControlBase
{
    public MainSettingsPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Registers the converters that the builders look up, then builds the page: language, number
    /// format, the on/off settings and the links, each bound to MainSettingsViewModel.
    /// </summary>
    private void InitializeComponent()
    {
        Resources["CultureInfoDisplayConverter"] = CreateCultureInfoDisplayConverter();
        Resources["IndexPlusOneConverter"] = CreateIndexPlusOneConverter();
        Resources["EnumStringConverter"] = CreateEnumStringConverter();
        Resources["EnumToBooleanConverter"] = CreateEnumToBooleanConverter();
        Resources["NumberFormatModeSampleConverter"] = CreateNumberFormatModeSampleConverter();

        var language = new ComboBox
        {
            ItemsSource = MainSettingsViewModel.SupportedCultures,
            ItemTemplate = new FuncDataTemplate<System.Globalization.CultureInfo>((_, _) => BuildLanguageItem()),
        };
        language.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedLanguage"));

        var numberFormat = new ComboBox
        {
            ItemTemplate = new FuncDataTemplate<NumberFormatMode>((_, _) => BuildNumberFormatModeItem()),
        };
        numberFormat.Bind(ItemsControl.ItemsSourceProperty, new Binding("NumberFormatModes"));
        numberFormat.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedNumberFormatMode"));

        var toggles = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<SettingsToggleItem>((_, _) => BuildToggleSettingRow()),
        };
        toggles.Bind(ItemsControl.ItemsSourceProperty, new Binding("ToggleItems"));

        var links = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel()),
            ItemTemplate = new FuncDataTemplate<SettingsLinkItem>((_, _) => BuildLinkButton()),
        };
        links.Bind(ItemsControl.ItemsSourceProperty, new Binding("LinkItems"));

        Content = new ScrollViewer
        {
            Content = new StackPanel
            {
                Margin = new Thickness(0, 16),
                Spacing = 12,
                Children =
                {
                    BuildLabeledRow("Language", language),
                    BuildLabeledRow("Number format", numberFormat),
                    toggles,
                    new Separator(),
                    links,
                },
            },
        };
    }

    private static Grid BuildLabeledRow(string label, Control control)
    {
        // Two equal star columns: the label sits in the left half, and the control is centred in
        // the right half with a minimum width of 260.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        grid.Children.Add(
            new TextBlock
            {
                Text = label,
                FontSize = 16,
                Margin = new Thickness(32, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            }
        );
        // The passed control is changed in place, so any alignment or minimum width the caller set
        // on it is overwritten here.
        control.HorizontalAlignment = HorizontalAlignment.Center;
        control.MinWidth = 260;
        Grid.SetColumn(control, 1);
        grid.Children.Add(control);
        return grid;
    }

    private TextBlock BuildLanguageItem()
    {
        var textBlock = new TextBlock();
        // A binding with no path passes the item itself, a CultureInfo, through the converter.
        // FindResource searches upward from this page, so it finds the entry registered in
        // InitializeComponent.
        textBlock.Bind(
            TextBlock.TextProperty,
            new Binding { Converter = this.FindResource("CultureInfoDisplayConverter") as IValueConverter }
        );
        return textBlock;
    }

    /// <summary>
    /// Each factory returns a new instance, so every page gets its own converter objects.
    /// </summary>
    private static CultureInfoDisplayConverter CreateCultureInfoDisplayConverter() => new();

    private static IndexPlusOneConverter CreateIndexPlusOneConverter() => new();

    private static EnumStringConverter CreateEnumStringConverter() => new();

    private static EnumToBooleanConverter CreateEnumToBooleanConverter() => new();

    private static NumberFormatModeSampleConverter CreateNumberFormatModeSampleConverter() => new();

    private static Grid BuildToggleSettingRow()
    {
        // Row 0 holds a separator spanning both columns, so every toggle row starts with a divider
        // line. Row 1 holds the header text on the left and the switch on the right.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };

        var separator = new Separator();
        grid.Children.Add(separator);
        Grid.SetRow(separator, 0);
        Grid.SetColumn(separator, 0);
        Grid.SetColumnSpan(separator, 2);

        var header = new TextBlock();
        grid.Children.Add(header);
        Grid.SetRow(header, 1);
        Grid.SetColumn(header, 0);
        header.Margin = new Thickness(32, 0, 0, 0);
        header.VerticalAlignment = VerticalAlignment.Center;
        header.FontSize = 16;
        header.Bind(TextBlock.TextProperty, new Binding("Header"));

        var toggle = new ToggleSwitch();
        grid.Children.Add(toggle);
        Grid.SetRow(toggle, 1);
        Grid.SetColumn(toggle, 1);
        toggle.Margin = new Thickness(0, 0, 32, 0);
        toggle.HorizontalAlignment = HorizontalAlignment.Center;
        toggle.FontSize = 16;
        toggle.Bind(ToggleSwitch.IsCheckedProperty, new Binding("IsChecked"));

        return grid;
    }

    private TextBlock BuildNumberFormatModeItem()
    {
        var textBlock = new TextBlock();
        var inlines = textBlock.Inlines!;

        var nameRun = new Run();
        // The mode value itself goes through the display-name converter, which forms the first
        // part of the item text.
        nameRun.Bind(Run.TextProperty, new Binding { Converter = EnumAttributeConverters.DisplayName });
        inlines.Add(nameRun);

        // The literal pieces join the two runs, so an item reads as "name - sample".
        inlines.Add(" ");
        inlines.Add(new Run { Text = "-" });
        inlines.Add(" ");

        var sampleRun = new Run();
        // Taken as a dynamic resource so the muted sample colour follows theme changes.
        sampleRun.Bind(
            TextElement.ForegroundProperty,
            new DynamicResourceExtension("TextFillColorSecondaryBrush")
        );
        // Looked up on this control at call time, so it must run after the page's resources are
        // loaded. The page's applied language is bound beside the item so the sample follows it.
        sampleRun.Bind(
            Run.TextProperty,
            new MultiBinding
            {
                Converter = this.FindResource("NumberFormatModeSampleConverter") as IMultiValueConverter,
                Bindings = { new Binding(), new Binding("DataContext.AppliedLanguage") { Source = this } },
            }
        );
        inlines.Add(sampleRun);

        return textBlock;
    }

    /// <summary>
    /// Each link item becomes a button whose command and visible text come from the item's Command
    /// and Name.
    /// </summary>
    private static HyperlinkIconButton BuildLinkButton()
    {
        var button = new HyperlinkIconButton
        {
            Margin = new Thickness(4, 4, 4, 4),
            Padding = new Thickness(12, 6, 12, 6)
        };
        button.Bind(Button.CommandProperty, new Binding("Command"));
        button.Bind(ContentControl.ContentProperty, new Binding("Name"));

        return button;
    }

    private static TextBlock BuildNameTextBlock()
    {
        var textBlock = new TextBlock();
        // Binds the Name of whatever item is the current data context.
        textBlock.Bind(TextBlock.TextProperty, new Binding("Name"));

        return textBlock;
    }
}
