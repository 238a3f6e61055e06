/*
 * Turns a view model into its control for content templates and frame navigation. Match accepts
 * any object whose type has a [View] attribute, but Build returns null unless that object is a
 * ViewModelBase. GetView then sets the view model as the view's DataContext.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia;

/// <summary>
/// Shows a view model through the view that its [View] attribute names, in content and in frames.
/// </summary>
public class ViewLocator : IDataTemplate, IFANavigationPageFactory
{
    public bool Match(object? data) => data?.GetType().GetCustomAttribute<ViewAttribute>() is not null;

    public Control? Build(object? param) => param is ViewModelBase viewModel ? GetView(viewModel) : null;

    public Control? GetPage(Type srcType) => (Control?)App.Services.GetService(srcType);

    public Control? GetPageFromObject(object target) => Build(target);

    public static Control GetView(ViewModelBase viewModel)
    {
        var viewType =
            viewModel.GetType().GetCustomAttribute<ViewAttribute>()?.ViewType
            ?? throw new InvalidOperationException($"{viewModel.GetType().Name} names no view");

        // A view type that App.Services does not resolve is built through its public parameterless
        // constructor.
        var view = (Control)(App.Services.GetService(viewType) ?? Activator.CreateInstance(viewType)!);
        view.DataContext = viewModel;
        return view;
    }
}
