using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using AvalancheX.Services;
using AvalancheX.Tools;
using VELVITO.Library.Data;

namespace Host
{
    /// <summary>
    /// Plays the host: opens the view named on the command line with key=value parameters, runs
    /// the command named by --run and prints the model as JSON. Messages and the views that the
    /// view model opens are answered from standard input; end of input means No or cancel.
    /// The database file is the setting BELSADEX_DB (default belsadex.db).
    /// </summary>
    public sealed class Program : IViewService, IExceptionHandler
    {
        private static readonly JsonSerializerOptions _json = new JsonSerializerOptions { WriteIndented = true, ReferenceHandler = ReferenceHandler.IgnoreCycles };

        public static async Task Main(string[] args)
        {
            string path = Environment.GetEnvironmentVariable("BELSADEX_DB") ?? "belsadex.db";
            if (File.Exists(path))
            {
                Db.ConnectionString = "Data Source=" + path;
            }
            else
            {
                Db.CreateDatabase("Data Source=" + path, true);
            }
            ToolSupport.DialLoader = DialLoader.LoadAsync;
            ApplicationContext.User = new ApplicationUser { Identity = await Db.FirstAsync<ApplicationIdentity>("SELECT IDUser, IDOwner, IDBranch FROM User ORDER BY IDUser LIMIT 1") };
            Program host = new Program();
            ServiceProvider.Register<IExceptionHandler>(host);
            MessageSupport.Handler = (type, text, buttons) => Task.FromResult(Ask(type + ": " + text + " [y/n]") == "y" ? MessageResult.Yes : MessageResult.No);

            ParameterMap parameters = new ParameterMap();
            foreach (string[] pair in args.Skip(1).TakeWhile(i => i != "--run").Select(i => i.Split('=', 2)))
            {
                parameters.Add(pair[0], Parse(pair[0], pair[1]));
            }
            object viewModel = await host.OpenAsync(args[0], parameters);
            string command = args.SkipWhile(i => i != "--run").Skip(1).FirstOrDefault();
            if (command != null)
            {
                object instance = viewModel.GetType().GetProperty(command).GetValue(viewModel);
                object result = instance.GetType().GetMethod(instance.GetType().GetMethod("ExecuteAsync") != null ? "ExecuteAsync" : "Execute").Invoke(instance, null);
                await (result as Task ?? Task.CompletedTask);
            }
            Console.WriteLine(JsonSerializer.Serialize(ModelOf(viewModel), _json));
        }

        public bool CanShowView(ViewCriteria viewCriteria) => FindViewModel(viewCriteria.Code) != null;

        public async Task<T> ShowView<T>(ViewCriteria viewCriteria)
        {
            object result = await ShowViewCore(viewCriteria);
            return result is T value ? value : default;
        }

        public Task ShowView(ViewCriteria viewCriteria) => ShowViewCore(viewCriteria);

        public void HandleException(Exception exception, object sender)
        {
            Console.Error.WriteLine(exception);
        }

        /// <summary>
        /// A picker returns the row whose number is typed, an edit view the saved model on y,
        /// any other view is printed and returns nothing.
        /// </summary>
        private async Task<object> ShowViewCore(ViewCriteria viewCriteria)
        {
            Console.WriteLine("View " + viewCriteria.Code);
            object viewModel = FindViewModel(viewCriteria.Code) == null ? null : await OpenAsync(viewCriteria.Code, viewCriteria.Parameters);
            object model = viewModel == null ? viewCriteria.Parameters : ModelOf(viewModel);
            if (model is IEnumerable rows && model is not ParameterMap)
            {
                object[] items = rows.Cast<object>().ToArray();
                for (int i = 0; i < items.Length; i++)
                {
                    Console.WriteLine((i + 1) + ": " + JsonSerializer.Serialize(items[i], _json));
                }
                return int.TryParse(Ask("Row number"), out int row) && row > 0 && row <= items.Length ? items[row - 1] : null;
            }
            Console.WriteLine(JsonSerializer.Serialize(model, _json));
            if (model is ISavable && Ask("Save? [y/n]") == "y")
            {
                await (Task)viewModel.GetType().GetMethod("SaveModelAsync").Invoke(viewModel, null);
                return ModelOf(viewModel);
            }
            return null;
        }

        private async Task<object> OpenAsync(string code, ParameterMap parameters)
        {
            object viewModel = Activator.CreateInstance(FindViewModel(code), this, this);
            await (Task)viewModel.GetType().GetMethod("InitializeAsync").Invoke(viewModel, [parameters]);
            return viewModel;
        }

        private static Type FindViewModel(string code)
        {
            string name = code == "PartnerVehicleInfoPage" ? "PartnerVehicleInfo" : code;
            return typeof(VELVITO.ViewModels.BELSADEX.Properties.Resources).Assembly.GetTypes().FirstOrDefault(i => i.Name == name + "ViewModel");
        }

        private static object ModelOf(object viewModel) => viewModel.GetType().GetProperty("Model").GetValue(viewModel);

        private static string Ask(string question)
        {
            Console.WriteLine(question);
            return Console.ReadLine()?.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Parses a parameter by its key: an ID is an int, a comma list or a key beginning with
        /// "Allowed" or ending in "List" an int[], true or false a bool, anything else a string.
        /// </summary>
        private static object Parse(string key, string text)
        {
            if (key.StartsWith("ID"))
            {
                return int.Parse(text);
            }
            if (text.Contains(',') || key.StartsWith("Allowed") || key.EndsWith("List"))
            {
                return text.Split(',').Select(int.Parse).ToArray();
            }
            return bool.TryParse(text, out bool flag) ? flag : text;
        }
    }
}
