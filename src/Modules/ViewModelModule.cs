/*
 * Registers the add-in's view models with an Autofac container in two lifetimes. The first group
 * is shared per lifetime scope, so every resolve within one scope returns the same instance. The
 * second group takes Autofac's default and builds a new instance on each resolve.
 */
using Autofac;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Lannolia.OutlookDesktopAddIn.ViewModel.Crm;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels;

namespace Lannolia.OutlookDesktopAddIn.Modules
{
	public class ViewModelModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			// One mail window (lifetime scope) holds one main view model and the view models it is made of.
			builder.RegisterType<MainViewModel>().InstancePerLifetimeScope();
			// Types registered with As<interface>() can be resolved only through that interface,
			// not by their own class. The others in this group resolve by class.
			builder.RegisterType<TabsControlViewModel>().As<ITabsControlViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<RecentTabViewModel>().InstancePerLifetimeScope();
			// Scoped view models resolved from different lifetime scopes are separate instances,
			// so state held in one scope never reaches another.
			builder.RegisterType<ChannelTabViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<CollectionsTabViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<UploadTabViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<SearchTabViewModel>().As<ISearchTabViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<ExperienceChannelViewerViewModel>().As<IExperienceChannelViewerViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<ChangeThemeViewModel>().As<IChangeThemeViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<NewVersionCheckViewModel>().As<INewVersionCheckViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<CheckForUpdatesViewModel>().As<ICheckForUpdatesViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<PrivacyPolicyViewModel>().As<IPrivacyPolicyViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<NoInternetConnectionViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<CrmViewModel>().As<ICrmViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<CrmPersonsViewModel>().As<ICrmPersonsViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<CrmRelatedObjectsViewModel>().As<ICrmRelatedObjectsViewModel>().InstancePerLifetimeScope();

			// With no lifetime given, each resolve builds a fresh instance, so two consumers
			// resolving one of these never share an instance or its state.
			builder.RegisterType<MultiComboBoxViewModel>().As<IMultiComboBoxViewModel>();
			builder.RegisterType<NetworkSettingsViewModel>();
			builder.RegisterType<LanguageSettingsViewModel>();
			builder.RegisterType<LandingViewModel>();
			builder.RegisterType<SettingsViewModel>();
			builder.RegisterType<OrganizationViewModel>();
			builder.RegisterType<LoginViewModel>();

			base.Load(builder);
		}
	}
}
