// Stand-in for Prism's MefBootstrapper (Prism is not served by NuGet): the Run sequence that
// Bootstrapper's header states, with the members Bootstrapper uses.
using System.ComponentModel.Composition.Hosting;
using System.Windows;

namespace Microsoft.Practices.Prism.MefExtensions
{
    public abstract class MefBootstrapper
    {
        protected AggregateCatalog AggregateCatalog { get; set; }

        protected CompositionContainer Container { get; set; }

        protected DependencyObject Shell { get; set; }

        public void Run()
        {
            AggregateCatalog = new AggregateCatalog();
            ConfigureAggregateCatalog();
            Container = new CompositionContainer(AggregateCatalog);
            ConfigureContainer();
            Shell = CreateShell();
            if (Shell != null)
                InitializeShell();
        }

        protected virtual void ConfigureAggregateCatalog() { }

        protected virtual void ConfigureContainer() { }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell() { }
    }
}
