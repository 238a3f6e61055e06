/*
 * Each method returns a new ClrPropertyInfo that describes one CLR property by its name, a getter,
 * an optional setter and its value type, so compiled bindings read and write it through these
 * delegates. Every getter and setter first casts the object to its declaring type, so passing an
 * instance of any other type throws InvalidCastException. The entries built with a null setter are
 * read-only: the progress report values and all the organize preview fields can only flow from the
 * source to the target.
 */
using Avalonia.Data.Core;
using Avalonia.Styling;
using StabilityMatrix.Avalonia.Models.CheckpointOrganizer;
using StabilityMatrix.Avalonia.ViewModels.Progress;
using StabilityMatrix.Core.Models.Progress;

namespace CompiledAvaloniaXaml;

/// <summary>
/// The properties that compiled bindings and markup extensions are provided for.
/// </summary>
public static class XamlIlHelpers
{
    /// <summary>
    /// The setter casts to the nullable ControlTheme, so assigning null clears BasedOn.
    /// </summary>
    public static IPropertyInfo ControlThemeBasedOnProperty() =>
        new ClrPropertyInfo(
            nameof(ControlTheme.BasedOn),
            o => ((ControlTheme)o).BasedOn,
            (o, v) => ((ControlTheme)o).BasedOn = (ControlTheme?)v,
            typeof(ControlTheme)
        );

    /// <summary>
    /// Typed as object because a setter's value can be of any type, so the value is stored without
    /// a cast.
    /// </summary>
    public static IPropertyInfo SetterValueProperty() =>
        new ClrPropertyInfo(nameof(Setter.Value), o => ((Setter)o).Value, (o, v) => ((Setter)o).Value = v, typeof(object));

    // The progress card (ProgressManagerPage BuildProgressCard): the item's title and progress report, and
    // the report's indeterminate flag, message and percentage.
    public static IPropertyInfo ProgressItemTitleProperty() =>
        new ClrPropertyInfo(
            nameof(ProgressItemViewModel.Title),
            o => ((ProgressItemViewModel)o).Title,
            (o, v) => ((ProgressItemViewModel)o).Title = (string)v!,
            typeof(string)
        );

    /// <summary>
    /// The setter casts with a null-forgiving operator, so the value is not checked for null before
    /// it is assigned.
    /// </summary>
    public static IPropertyInfo ProgressItemProgressProperty() =>
        new ClrPropertyInfo(
            nameof(ProgressItemViewModel.Progress),
            o => ((ProgressItemViewModel)o).Progress,
            (o, v) => ((ProgressItemViewModel)o).Progress = (ProgressReport)v!,
            typeof(ProgressReport)
        );

    /// <summary>
    /// Read-only: the setter is null, and the value type is bool.
    /// </summary>
    public static IPropertyInfo ProgressReportIsIndeterminateProperty() =>
        new ClrPropertyInfo(nameof(ProgressReport.IsIndeterminate), o => ((ProgressReport)o).IsIndeterminate, null, typeof(bool));

    public static IPropertyInfo ProgressReportMessageProperty() =>
        new ClrPropertyInfo(nameof(ProgressReport.Message), o => ((ProgressReport)o).Message, null, typeof(string));

    /// <summary>
    /// Declared as double, the type a progress bar value binds to.
    /// </summary>
    public static IPropertyInfo ProgressReportPercentageProperty() =>
        new ClrPropertyInfo(nameof(ProgressReport.Percentage), o => ((ProgressReport)o).Percentage, null, typeof(double));

    // The organize preview row (OrganizeModelsDialog PreviewItemTemplate.Build): status, name, current and target
    // path, note.
    public static IPropertyInfo PreviewItemStatusProperty() =>
        new ClrPropertyInfo(nameof(ModelOrganizationPreviewItem.Status), o => ((ModelOrganizationPreviewItem)o).Status, null, typeof(ModelOrganizationPreviewStatus));

    /// <summary>
    /// Read-only like the other preview entries: they only show each item's values.
    /// </summary>
    public static IPropertyInfo PreviewItemDisplayNameProperty() =>
        new ClrPropertyInfo(nameof(ModelOrganizationPreviewItem.DisplayName), o => ((ModelOrganizationPreviewItem)o).DisplayName, null, typeof(string));

    public static IPropertyInfo PreviewItemCurrentPathProperty() =>
        new ClrPropertyInfo(nameof(ModelOrganizationPreviewItem.CurrentPath), o => ((ModelOrganizationPreviewItem)o).CurrentPath, null, typeof(string));

    public static IPropertyInfo PreviewItemTargetPathProperty() =>
        new ClrPropertyInfo(nameof(ModelOrganizationPreviewItem.TargetPath), o => ((ModelOrganizationPreviewItem)o).TargetPath, null, typeof(string));

    public static IPropertyInfo PreviewItemNoteProperty() =>
        new ClrPropertyInfo(nameof(ModelOrganizationPreviewItem.Note), o => ((ModelOrganizationPreviewItem)o).Note, null, typeof(string));
}
