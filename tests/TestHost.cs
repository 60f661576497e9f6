using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using AvalancheX.Services;
using AvalancheX.Tools;
using VELVITO.Library.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELSADEX.Tests
{
    /// <summary>
    /// Plays the host for a test: a fresh database from schema.sql and seed.sql, the seed's user
    /// signed in, scripted message answers and views.
    /// </summary>
    public sealed class TestHost : IViewService, IExceptionHandler, IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public TestHost()
        {
            Db.CreateDatabase("Data Source=" + _path + ";Pooling=False", true);
            ToolSupport.DialLoader = DialLoader.LoadAsync;
            ApplicationContext.User = new ApplicationUser { Identity = { IDUser = 1, IDOwner = 1, IDBranch = 2 } };
            MessageSupport.Handler = (type, text, buttons) =>
            {
                Messages.Add(text);
                return Task.FromResult(Answers.Count > 0 ? Answers.Dequeue() : MessageResult.No);
            };
            ServiceProvider.Register<IExceptionHandler>(this);
        }

        /// <summary>Gets the texts of the messages shown, in order.</summary>
        public List<string> Messages { get; } = new List<string>();

        /// <summary>Gets the user's answers to the next messages; No when none is left.</summary>
        public Queue<MessageResult> Answers { get; } = new Queue<MessageResult>();

        /// <summary>Gets the views opened, in order.</summary>
        public List<ViewCriteria> ShownViews { get; } = new List<ViewCriteria>();

        /// <summary>Gets what the user does in a view, by view code: the view's result.</summary>
        public Dictionary<string, Func<ViewCriteria, Task<object>>> Views { get; } = new Dictionary<string, Func<ViewCriteria, Task<object>>>();

        public Func<ViewCriteria, bool> CanShow { get; set; } = criteria => true;

        /// <summary>
        /// Creates a view model as the host does and initializes it with the parameters.
        /// </summary>
        public async Task<T> OpenAsync<T>(ParameterMap parameters = null)
        {
            T viewModel = (T)Activator.CreateInstance(typeof(T), this, this);
            await (Task)typeof(T).GetMethod("InitializeAsync").Invoke(viewModel, [parameters ?? new ParameterMap()]);
            return viewModel;
        }

        public Task<int> ExecuteAsync(string sql, object args = null) => Db.ExecuteAsync(sql, args);

        public Task<List<T>> QueryAsync<T>(string sql, object args = null) => Db.QueryAsync<T>(sql, args);

        public bool CanShowView(ViewCriteria viewCriteria) => CanShow(viewCriteria);

        public async Task<T> ShowView<T>(ViewCriteria viewCriteria)
        {
            ShownViews.Add(viewCriteria);
            return Views.TryGetValue(viewCriteria.Code, out var view) ? (T)await view(viewCriteria) : default;
        }

        public Task ShowView(ViewCriteria viewCriteria) => ShowView<object>(viewCriteria);

        public void HandleException(Exception exception, object sender)
        {
            ExceptionDispatchInfo.Capture(exception).Throw();
        }

        public void Dispose()
        {
            File.Delete(_path);
        }
    }
}
