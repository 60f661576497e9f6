// Stand-in for the AvalancheX framework: parameters, observable objects, messages, commands and
// small helpers that the view models use. Written from the callers in src/.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace AvalancheX
{
    /// <summary>
    /// Named parameters handed to a view model.
    /// </summary>
    public class ParameterMap : Dictionary<string, object>
    {
        public ParameterMap()
        {
        }

        public ParameterMap(int capacity)
            : base(capacity)
        {
        }
    }

    public static class ParameterMapExtensions
    {
        /// <summary>
        /// Gets the value stored under the key, or the default when the key is missing.
        /// </summary>
        public static TResult GetValue<TKey, TValue, TResult>(this IDictionary<TKey, TValue> dictionary, TKey key, TResult defaultValue)
        {
            return dictionary.TryGetValue(key, out TValue value) && value is TResult result ? result : defaultValue;
        }
    }
}

namespace AvalancheX.Client
{
    /// <summary>
    /// Base of objects that notify about property changes.
    /// </summary>
    public class ObservableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref field, value, null, propertyName);
        }

        protected bool SetProperty<T>(ref T field, T value, Action<T, T> onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            T oldValue = field;
            field = value;
            OnPropertyChanged(propertyName);
            onChanged?.Invoke(oldValue, value);
            return true;
        }
    }

    /// <summary>
    /// The code of a view and the parameters it is opened with.
    /// </summary>
    public class ViewCriteria
    {
        public ViewCriteria(string code, ParameterMap parameters = null)
        {
            Code = code;
            Parameters = parameters ?? new ParameterMap();
        }

        public string Code { get; }

        public ParameterMap Parameters { get; }
    }

    /// <summary>
    /// The signed-in user, set by the host at sign-in.
    /// </summary>
    public static class ApplicationContext
    {
        public static ApplicationUser User { get; set; }
    }

    public class ApplicationUser
    {
        public ApplicationIdentity Identity { get; set; } = new ApplicationIdentity();
    }

    public class ApplicationIdentity
    {
        public int IDUser { get; set; } = int.MinValue;

        public int IDOwner { get; set; } = int.MinValue;

        public int IDBranch { get; set; } = int.MinValue;
    }
}

namespace AvalancheX.Client.Interfaces
{
    public interface IExceptionHandler
    {
        void HandleException(Exception exception, object sender);
    }

    /// <summary>
    /// Opens views for view codes; implemented by the host.
    /// </summary>
    public interface IViewService
    {
        bool CanShowView(ViewCriteria viewCriteria);

        Task<T> ShowView<T>(ViewCriteria viewCriteria);

        Task ShowView(ViewCriteria viewCriteria);
    }
}

namespace AvalancheX.Client.Components
{
    public enum MessageType
    {
        Information,
        Warning,
        Error,
        Question,
        YesNo,
        OK
    }

    public enum MessageResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No,
        Yes2C,
        No2C
    }

    public enum MessageHandlerType
    {
        Default,
        YesNo,
        Sync
    }

    /// <summary>
    /// Shows messages to the user; the host plugs in how through <see cref="Handler"/>.
    /// </summary>
    public static class MessageSupport
    {
        public static Func<MessageType, string, MessageHandlerType, Task<MessageResult>> Handler { get; set; }

        public static Task<MessageResult> AddMessageAsync(MessageType type, string text, object owner = null, MessageHandlerType buttons = MessageHandlerType.Default)
        {
            return Handler?.Invoke(type, text, buttons) ?? Task.FromResult(MessageResult.None);
        }

        public static void ShowError(string text)
        {
            _ = AddMessageAsync(MessageType.Error, text);
        }
    }
}

namespace AvalancheX.Components
{
    public static class DateTimeSupport
    {
        /// <summary>
        /// Gets today in Central European time.
        /// </summary>
        public static DateTime CESTToday => TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "Europe/Prague").Date;
    }
}

namespace AvalancheX.Threading
{
    public delegate Task AsyncEventHandler(object sender, EventArgs e);
}

namespace AvalancheX.Copy
{
    /// <summary>
    /// Runs the enter action now and the exit action when disposed.
    /// </summary>
    public sealed class StateBlock : IDisposable
    {
        private Action _exit;

        public StateBlock(Action enter, Action exit)
        {
            enter?.Invoke();
            _exit = exit;
        }

        public void Dispose()
        {
            _exit?.Invoke();
            _exit = null;
        }
    }
}

namespace AvalancheX.Services
{
    /// <summary>
    /// Services registered by the host.
    /// </summary>
    public static class ServiceProvider
    {
        private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static void Register<T>(T service)
        {
            _services[typeof(T)] = service;
        }

        public static T GetService<T>()
        {
            return (T)_services[typeof(T)];
        }
    }
}

namespace AvalancheX.Properties
{
    public static class Resources
    {
        public static string NoSaveInvalidException => "The record cannot be saved because it is not valid.";

        public static string NullValueItemName => "(none)";
    }
}
