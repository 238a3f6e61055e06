// Stands in for Avalonia.Xaml.Interactions: Avalonia.Xaml.Interactions.Core.InvokeCommandAction.
using System.Windows.Input;
using Avalonia.Xaml.Interactivity;

namespace Avalonia.Xaml.Interactions.Core;

public class InvokeCommandAction : StyledElement, IAction
{
    public static readonly StyledProperty<ICommand?> CommandProperty =
        AvaloniaProperty.Register<InvokeCommandAction, ICommand?>(nameof(Command));

    public static readonly StyledProperty<object?> CommandParameterProperty =
        AvaloniaProperty.Register<InvokeCommandAction, object?>(nameof(CommandParameter));

    public ICommand? Command
    {
        get => GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    // Without a CommandParameter the trigger's parameter (the event args) goes to the command.
    public object? Execute(object? sender, object? parameter)
    {
        var argument = IsSet(CommandParameterProperty) ? CommandParameter : parameter;
        if (Command is not { } command || !command.CanExecute(argument))
            return false;
        command.Execute(argument);
        return true;
    }
}
