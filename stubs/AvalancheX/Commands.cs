// Stand-in for the AvalancheX commands: each runs its delegate only when its predicate allows it.
using System;
using System.Threading.Tasks;
using AvalancheX.ComponentModel;

namespace AvalancheX.ComponentModel
{
    /// <summary>
    /// Owner of a view model's commands.
    /// </summary>
    public sealed class CommandManager
    {
    }
}

namespace AvalancheX.Client
{
    public class AsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute, string text, CommandManager commandManager)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute?.Invoke() ?? true;

        public async Task ExecuteAsync()
        {
            if (CanExecute())
            {
                await _execute();
            }
        }
    }

    public class AsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute, string text, CommandManager commandManager)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute?.Invoke(parameter) ?? true;

        public async Task ExecuteAsync(T parameter)
        {
            if (CanExecute(parameter))
            {
                await _execute(parameter);
            }
        }
    }
}

namespace AvalancheX.Extensions
{
    public class RelayCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute, string text, CommandManager commandManager)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute?.Invoke() ?? true;

        public void Execute()
        {
            if (CanExecute())
            {
                _execute();
            }
        }
    }

    public class RelayCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute, string text, CommandManager commandManager)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(parameter);
            }
        }
    }
}
