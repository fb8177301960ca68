// Stand-in for the SpeedRunner host program (not part of this project): one window that loads
// the plugins from the per-user store, shows each in a tab and runs their life cycle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using taltetix.SpeedRunner.Core;
using taltetix.SpeedRunner.Core.UI;
using PluginApp = taltetix.SpeedRunner.Core.SDK.Applications.Application;

namespace taltetix.SpeedRunner
{
    public static class Host
    {
        [STAThread]
        public static void Main()
        {
            // The plugins reference the assembly SpeedCore, which runs here under the file name
            // SpeedRunner.exe: a reference is answered with the loaded assembly of that name.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
                AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == new AssemblyName(e.Name).Name);

            var application = new System.Windows.Application();
            var pluginFolder = Path.Combine(Constants.PathToStore, "Plugins", "Applications");
            Directory.CreateDirectory(pluginFolder);
            Directory.CreateDirectory(Constants.PathToCacheHome);

            var apps = new List<PluginApp>();
            var tabs = new TabControl();
            foreach (var file in Directory.GetFiles(pluginFolder, "*.srp"))
            {
                try
                {
                    foreach (var type in Assembly.LoadFrom(file).GetTypes().Where(t => t.IsSubclassOf(typeof(PluginApp)) && !t.IsAbstract))
                    {
                        var app = (PluginApp)Activator.CreateInstance(type);
                        app.Initialize();
                        apps.Add(app);
                        tabs.Items.Add(new TabItem { Header = app.AppName, ToolTip = app.AppDescription, Content = app });
                    }
                }
                catch (Exception ex)
                {
                    CoreTools.WriteErrorLog(ex);
                }
            }

            tabs.SelectionChanged += (s, e) =>
            {
                // The plugins' own selectors raise this event too, and it bubbles up to here.
                if (e.Source != tabs)
                {
                    return;
                }

                var left = e.RemovedItems.OfType<TabItem>().Select(t => (PluginApp)t.Content).ToList();
                var shown = e.AddedItems.OfType<TabItem>().Select(t => (PluginApp)t.Content).ToList();
                // ContextIdle comes after the plugins' delayed work (TaskPool.Delay), so a session
                // begins on the data that Initialize loads.
                tabs.Dispatcher.BeginInvokeSafe(() =>
                {
                    left.ForEach(app => app.SessionEnd());
                    shown.ForEach(app => app.SessionBegin());
                }, DispatcherPriority.ContextIdle);
            };

            var window = new Window { Title = "SpeedRunner", Width = 800, Height = 600, Content = tabs };
            window.Closing += (s, e) => (tabs.SelectedContent as PluginApp)?.SessionEnd();
            window.Closed += (s, e) => apps.ForEach(app => app.Shutdown());
            application.Run(window);
        }
    }
}
