using System.Net.Http;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Input;
using Injectio.Attributes;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Models.Progress;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.Views;

    /// <inheritdoc />
    [RegisterTransient<CivitDetailsPage>]
    public partial class CivitDetailsPage : UserControlBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CivitDetailsPage"/> class.
        /// </summary>
        public CivitDetailsPage()
        {
            InitializeComponent();

            // The folder menu gets one item per download location each time it opens.
            var folderFlyout = (FAMenuFlyout)DownloadButton.Flyout!;
            folderFlyout.Opening += (_, _) =>
                folderFlyout.ItemsSource = ((DataContext as CivitDetailsPageViewModel)?.DownloadFolderMenuItems ?? [])
                    .Select(location =>
                    {
                        var item = CreateDownloadLocationMenuItem();
                        item.DataContext = location;
                        return item;
                    })
                    .ToList();
        }

        /// <inheritdoc />
        protected override void OnLoaded(RoutedEventArgs e)
        {
            // Add context menu handler
            CivitFilesDataGrid.AddHandler(
                PointerPressedEvent,
                DataGrid_OnPointerPressed,
                RoutingStrategies.Tunnel
            );

            // The handler is added before base.OnLoaded runs.
            base.OnLoaded(e);
        }

        /// <summary>
        /// A right click selects the file row under the pointer, so the context menu acts on it.
        /// </summary>
        private void DataGrid_OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsRightButtonPressed
                && (e.Source as Visual)?.FindAncestorOfType<DataGridRow>(true)?.DataContext is { } file)
                CivitFilesDataGrid.SelectedItem = file;
        }

        /// <summary>
        /// Creates the command resource that forwards to the view model's download command.
        /// </summary>
        private static StandardUICommand CreateDownloadToSelectedLocationCommand()
        {
            var command = new StandardUICommand();
            // The binding resolves against the command's DataContext, so the view model must
            // expose DownloadToSelectedLocationCommand.
            command.Bind(XamlUICommand.CommandProperty, new Binding("DownloadToSelectedLocationCommand"));
            return command;
        }

        /// <summary>
        /// Creates a menu entry for a download location, showing the location and
        /// passing it to the download command.
        /// </summary>
        private FluentAvalonia.UI.Controls.MenuFlyoutItem CreateDownloadLocationMenuItem()
        {
            var item = new FluentAvalonia.UI.Controls.MenuFlyoutItem();
            // BeginInit and EndInit group the command and both bindings into one initialization of
            // the item.
            item.BeginInit();

            // The command comes from a resource on this page, not from the item's DataContext; the
            // lookup walks up from the page, so it needs the resource defined there, and a missing
            // one leaves the item with no command.
            item.Command = this.FindResource("DownloadToSelectedLocationCommand") as ICommand;
            // An empty binding passes the item's own DataContext, the download location it stands
            // for, as the parameter.
            item.Bind(FluentAvalonia.UI.Controls.MenuFlyoutItem.CommandParameterProperty, new Binding());
            // The same empty binding shows the location itself as the menu text.
            item.Bind(FluentAvalonia.UI.Controls.MenuFlyoutItem.TextProperty, new Binding());

            item.EndInit();
            return item;
        }
    }
