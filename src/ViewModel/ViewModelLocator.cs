/*
 * Owns one static Autofac container for the add-in and a table of child lifetime scopes keyed by
 * Guid; the static properties resolve from the root container. Initialize must run first. It
 * builds the container from the two modules plus the caller's logger and version service,
 * registers it as the global service locator, and only then sets the flag that
 * WaitUntilInitialized polls. Resolve creates a scope the first time an id is used.
 * GetCurrentWindowMainViewModel and CreateMainViewModel use Resolve to get a MainViewModel tagged
 * with that scope id.
 */
using Autofac;

using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Threading;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Modules;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    /// <summary>
    /// This class contains all ViewModels in the application.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Null until Initialize has run, so the resolving members below fail if called earlier.
        /// </summary>
        private static IContainer _container;
        private static bool _isInitialized;
        /// <summary>
        /// A plain Dictionary; Resolve only reads and writes it inside a UI dispatcher call.
        /// </summary>
        public static readonly Dictionary<Guid, ILifetimeScope> Scopes = new Dictionary<Guid, ILifetimeScope>();

        /// <summary>
        /// Each access resolves again from the root container, not from a window scope.
        /// </summary>
        public LandingViewModel LandingViewModel => _container.Resolve<LandingViewModel>();
        public SettingsViewModel SettingsViewModel => _container.Resolve<SettingsViewModel>();

        public static ILannoliaApiLogicService LannoliaApiLogicService => _container.Resolve<ILannoliaApiLogicService>();
        public static ILanguageService LanguageService => _container.Resolve<ILanguageService>();
        public static IPerformanceCounterService PerformanceCounterService => _container.Resolve<IPerformanceCounterService>();
        public static INavigationService NavigationService => _container.Resolve<INavigationService>();
        public static ILoggerService LoggerService => _container.Resolve<ILoggerService>();
        public static ITelemetryService TelemetryService => _container.Resolve<ITelemetryService>();
        public static IFileStorageService FilesStoreService => _container.Resolve<IFileStorageService>();
        public static NoInternetConnectionViewModel NoInternetConnectionViewModel =>
            _container.Resolve<NoInternetConnectionViewModel>();

        public static void Initialize(ILoggerService loggerService,
            IAssemblyVersionService assemblyVersionService)
        {
            loggerService.Log("Initialize service locator", LogLevel.Info);
            InitializeAutofac(loggerService, assemblyVersionService);
            loggerService.Log("Service locator is initialized", LogLevel.Info);
            _isInitialized = true;
        }

        public static MainViewModel GetCurrentWindowMainViewModel()
        {
            // With no scopes yet this is Guid.Empty, and Resolve then creates a scope under that
            // id.
            var scopeId = Scopes.LastOrDefault().Key;

            if (Globals.ThisAddIn.GetOrCreateCurrentWrapper(alwaysCreate: false) == null)
            {
                var mainViewModel = Resolve<MainViewModel>(scopeId);
                mainViewModel.ScopeId = scopeId.ToString();
                return mainViewModel;
            }
            // When a current wrapper exists, its Id picks the scope instead of the last entry in
            // Scopes.
            scopeId = Globals.ThisAddIn.GetOrCreateCurrentWrapper(alwaysCreate: true).Id;
            var viewModel = Resolve<MainViewModel>(scopeId);
            viewModel.ScopeId = scopeId.ToString();
            return viewModel;
        }
        public static void CreateMainViewModel(Guid scopeId)
        {
            try
            {
                // Failures are logged and swallowed, so callers get no signal that creation
                // failed.
                var viewModel = Resolve<MainViewModel>(scopeId);
                viewModel.ScopeId = scopeId.ToString();

            }
            catch (Exception exc)
            {
                LoggerService.Log($"Could not create main view model with id {scopeId.ToString()}", LogLevel.Info);
                LoggerService.Log(exc, LogLevel.Error);
            }
        }

        public static T Resolve<T>(Guid scopeId)
        {
            T resolvedObject = default(T);
            // Invoke runs the lambda synchronously on the UI thread, so resolvedObject is filled
            // in before the return. A resolution error is rethrown to the caller.
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                ILifetimeScope scope;
                if (Scopes.ContainsKey(scopeId))
                {
                    scope = Scopes[scopeId];
                }
                else
                {
                    // The Guid becomes the scope's tag, and the new scope is kept so later calls
                    // with the same id reuse it.
                    scope = _container.BeginLifetimeScope(scopeId);
                    Scopes[scopeId] = scope;
                }
                resolvedObject = scope.Resolve<T>();
            });
            return resolvedObject;
        }

        public static void WaitUntilInitialized()
        {
            // Blocks the calling thread in 100 ms steps, with no timeout, until Initialize has
            // finished.
            while (!_isInitialized )
            {
                Thread.Sleep(100);
            }
        }

        public static void UnregisterViewModelsFromMainView()
        {
            _container.Resolve<IPerformanceCounterService>()?.Reset();
            _container.Resolve<ISelectionTrackingService>()?.Reset();
        }

        static void InitializeAutofac(ILoggerService loggerService, IAssemblyVersionService assemblyVersionService)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ServiceModule());
            builder.RegisterModule(new ViewModelModule());
            builder.RegisterInstance(loggerService).As<ILoggerService>();
            builder.RegisterInstance(assemblyVersionService).As<IAssemblyVersionService>();
            _container = builder.Build();

            // Code that goes through ServiceLocator.Current resolves from this same container.
            var autofacLocator = new AutofacServiceLocator(_container);
            ServiceLocator.SetLocatorProvider(() => autofacLocator);
        }

        public static void Cleanup()
        {
            // Resets services resolved from the root container; the scopes in Scopes are left as
            // they are.
            _container.Resolve<ILannoliaApiService>()?.Reset();
            _container.Resolve<ISelectionTrackingService>()?.Reset();
        }

        public static void LogScopes()
        {
            LoggerService.Log($"There are {Scopes.Count} scopes", LogLevel.Info);
            foreach(var scope in Scopes)
            {
                LoggerService.Log($"Scope: {scope.Key}", LogLevel.Info);
            }
        }
    }
}
