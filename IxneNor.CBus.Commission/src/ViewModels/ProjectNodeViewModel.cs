/*
 * Supplies a project tree node whose Title fills a localized format with the name of the matching
 * project in the project service's cache. The cache watch is created each time the view activates
 * and is disposed when it deactivates. Deactivation itself only logs.
 */
using static Splat.DependencyResolverMixins;
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class ProjectNodeViewModel : BaseViewModel
    {
        private bool disposed = false;

        private ObservableAsPropertyHelper<string> titlepropertyhelper;

        private IProjectService projectservice;

        private string name;

        /// <summary>
        /// Reads the helper's current value, so Title can only be read after the first activation
        /// has assigned titlepropertyhelper.
        /// </summary>
        public string Title => string.Format(IxneNor.CBus.Language.Projects.CBusProjectTitle, this.titlepropertyhelper.Value);

        public ProjectNodeViewModel(string projectname)
        {
            name = projectname;
            this.projectservice = Splat.Locator.Current.GetService<IProjectService>();

            this.WhenActivated((Action<IDisposable> dispose) =>
            {
                ViewModelActivated(dispose);
                // Registers the deactivation callback in the same disposal scope, so it runs when
                // the activation ends.
                dispose(Disposable.Create(() => ViewModelDeactivated()));
            });
        }

        private void ViewModelActivated(Action<IDisposable> dispose)
        {
            // Watches the cache entry keyed by the constructor's name, so Title follows later
            // changes to that stored project's name. The watch ends when the view deactivates and
            // starts again on the next activation.
            this.titlepropertyhelper = this.projectservice.ObservableProjectsCache.WatchValue(name).Select(x => x.Name).ToProperty(this, x => x.Title);
            dispose(this.titlepropertyhelper);
        }


        private void ViewModelDeactivated()
        {
            Log.Trace("Entered (ViewModelDeactivated)");
            Log.Trace("Exited (ViewModelDeactivated)");
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls run the base disposal only once.
            if (this.disposed) return;

            base.Dispose(disposing);

            this.disposed = true;
        }
    }
}
