/*
 * Builds the add-in's Autofac service graph: when the module is registered with a container
 * builder, Load maps each concrete service, repository, factory and wrapper to the interface
 * callers resolve, and picks a lifetime for it. Every one of these interface registrations goes
 * through a dynamic proxy that routes its calls to a MethodLogger interceptor, so the interceptor
 * registration has to sit in the same container. The container is the only state shared between
 * the registrations.
 */
using System.Net.Http;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using Autofac.Extras.DynamicProxy;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Polly;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Caching;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Crm;
using Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient;
using Lannolia.OutlookDesktopAddIn.Services;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;
using Lannolia.OutlookDesktopAddIn.Services.Implementations.Loggers;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Lannolia.OutlookDesktopAddIn.ViewModel.Crm;

namespace Lannolia.OutlookDesktopAddIn.Modules
{
	/// <summary>
	/// Autofac module whose registrations reach a container only when it is passed to
	/// ContainerBuilder.RegisterModule, which invokes Load.
	/// </summary>
	public class ServiceModule : Module
	{
		/// <summary>
		/// Each registration with no lifetime call is instance-per-dependency, so every resolve
		/// builds a new object. SingleInstance shares one object across the root container.
		/// InstancePerLifetimeScope gives one object per scope, and when it is resolved from the
		/// root it acts like a singleton.
		/// </summary>
		protected override void Load(ContainerBuilder builder)
		{
			// InterceptedBy(typeof(MethodLogger)) resolves the interceptor from the container by
			// this type, so removing this registration makes every intercepted resolve below fail.
			// Being instance-per-dependency, each proxy gets its own MethodLogger.
			builder.Register(_ => new MethodLogger());

			// EnableInterfaceInterceptors proxies only the IShowcaseFinalizationTimerFactory
			// interface. Code that resolves or news up the concrete type, or calls its own members
			// internally, bypasses logging.
			builder.RegisterType<ShowcaseFinalizationTimerFactory>().As<IShowcaseFinalizationTimerFactory>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			// One shared counter service, so any counters or state it holds are seen by every
			// consumer.
			builder.RegisterType<PerformanceCounterService>().As<IPerformanceCounterService>().SingleInstance().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<ApiCacheManager>().As<IApiCacheManager>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<DataRestClient>().As<IDataRestClient>().EnableInterfaceInterceptors().InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<EnvironmentService>().As<IEnvironmentService>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<TicketTimerFactory>().As<ITicketTimerFactory>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<MailItemService>().As<IMailItemService>().EnableInterfaceInterceptors().InterceptedBy(typeof(MethodLogger));
			// Scoped, so components resolved in the same lifetime scope share one tracking
			// instance.
			builder.RegisterType<DeviceEventTrackingService>().As<IDeviceEventTrackingService>().InstancePerLifetimeScope().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			// Singleton: a single instance and its proxy live as long as the root container.
			builder.RegisterType<MailInteractionService>().As<IMailInteractionService>().SingleInstance().EnableInterfaceInterceptors().InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<LannoliaRibbon>().As<ILannoliaRibbon>().InstancePerLifetimeScope().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<ThemeViewModelFactory>().As<IThemeViewModelFactory>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<NoInternetConnectionViewModelFactory>().As<INoInternetConnectionViewModelFactory>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<MailItemInspectorWrapperFactory>().As<IMailItemInspectorWrapperFactory>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<SentryTelemetryService>().As<ITelemetryService>().SingleInstance().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<WordDocumentService>().As<IWordDocumentService>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<MailBodyParserService>().As<IMailBodyParserService>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<FileLannoliaDataRepository>().As<ILannoliaDataRepository>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<NavigationService>().As<INavigationService>().EnableInterfaceInterceptors().InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<FileService>().As<IFileService>().EnableInterfaceInterceptors().InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<RealDateTimeService>().As<IDateTimeService>().EnableInterfaceInterceptors().InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<BrowserService>().As<IBrowserService>().EnableInterfaceInterceptors().InterceptedBy(typeof(MethodLogger));
			// Scoped session data: a new lifetime scope gets a fresh repository, while resolves
			// from the root share the root-scope instance.
			builder.RegisterType<SessionRepository>().As<ISessionRepository>().InstancePerLifetimeScope().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<OpenFileDialogService>().As<IOpenFileDialogService>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<FileSystemStorageService>().As<IFileStorageService>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<LannoliaApiService>().As<ILannoliaApiService>().SingleInstance().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<LannoliaApiLogicService>().As<ILannoliaApiLogicService>().SingleInstance().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			// Fully qualified because the suggestion types live in the WpfControls namespace,
			// which is not imported here. Interception still applies, since the registration is
			// against ISuggestionProvider.
			builder.RegisterType<WpfControls.SuggestionsTextBox.SearchSuggestionProvider>().As<WpfControls.SuggestionsTextBox.ISuggestionProvider>().SingleInstance()
				.EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<UploadValidationService>().As<IUploadValidationService>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<ChannelNodeItemViewModelFactory>().As<IChannelNodeItemViewModelFactory>().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<SelectionTrackingService>().As<ISelectionTrackingService>().InstancePerLifetimeScope().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<DraftsRepository>().As<IDraftsRepository>().InstancePerLifetimeScope().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			// A SingleInstance component that takes a scoped service as a dependency gets the
			// root-scope instance of it, not the one belonging to the caller's scope.
			builder.RegisterType<CrmAuthenticator>().As<ICrmAuthenticator>().InstancePerLifetimeScope().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<CrmRules>().As<ICrmRules>().InstancePerLifetimeScope().EnableInterfaceInterceptors().InterceptedBy(typeof(MethodLogger));
			// Registered as a singleton, so whatever state CrmService holds lasts for the life of
			// the container and is shared by every consumer.
			builder.RegisterType<CrmService>().As<ICrmService>().SingleInstance().EnableInterfaceInterceptors().InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<CrmServiceWrapper>().As<ICrmServiceWrapper>().SingleInstance().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));

			// Scoped rather than singleton, so each lifetime scope gets its own mail item wrapper.
			builder.RegisterType<MailItemWrapper>().As<IMailItemWrapper>().InstancePerLifetimeScope().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));
			builder.RegisterType<TagCategoriesWrapper>().As<ITagCategoriesWrapper>().SingleInstance().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));

			// One language service for the whole container, so a language it holds is seen by
			// every consumer.
			builder.RegisterType<LanguageService>().As<ILanguageService>().SingleInstance().EnableInterfaceInterceptors()
				.InterceptedBy(typeof(MethodLogger));

			// Calls the Module base implementation after this module's own registrations.
			base.Load(builder);
		}
	}
}
