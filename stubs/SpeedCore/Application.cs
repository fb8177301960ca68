// Stand-in for the SpeedRunner host's plugin base class (assembly SpeedCore): only what the
// plugins use.
using System.Windows.Controls;

namespace taltetix.SpeedRunner.Core.SDK.Applications
{
    public enum AppCategory
    {
        Utility
    }

    public enum LayoutStrategy
    {
        StackedApp
    }

    /// <summary>
    /// The root element of a plugin's view. The host creates it, calls Initialize once,
    /// SessionBegin when it is shown, SessionEnd when it is left and Shutdown on exit.
    /// </summary>
    public abstract class Application : UserControl
    {
        public abstract string AppName { get; }

        public virtual string AppDescription { get; protected set; }

        public abstract AppCategory Category { get; }

        public abstract LayoutStrategy LayoutMode { get; }

        public virtual void Initialize()
        {
        }

        public virtual void SessionBegin()
        {
        }

        public virtual void SessionEnd()
        {
        }

        public virtual void Shutdown()
        {
        }
    }
}
