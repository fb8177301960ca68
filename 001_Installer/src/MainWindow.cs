/*
 * Runs the installer window: it gathers the user's choices, then on a thread-pool thread checks
 * the .NET Framework version, closes or kills running copies of the application, unpacks embedded
 * resources into the program folder and a per-user data folder, writes an uninstall entry under
 * the current user's registry hive, and starts the installed program. Worker code reaches controls
 * through Dispatcher.Invoke, and each deployment step advances the progress bar through
 * ReportProgressStep. In quiet mode installation starts by itself once the window has rendered;
 * otherwise the Install button or the Enter key starts it. A second thread meanwhile fades in
 * icons of programs found on the machine.
 */
using System;
using System.IO;
using System.Threading;
using System.Drawing.Imaging;
using System.Resources;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Microsoft.Win32;
using DD =System.Diagnostics;
using WF =System.Windows.Forms;
using Installer.Properties;
using Interop =Installer.DORLADOR.PlatformApi;
namespace Installer
{
    public partial class MainWindow: DORLADOR.GlassWindow
    {
        /// <summary>
        /// Process name searched for running instances, and the name of the per-user data folder
        /// and desktop shortcut.
        /// </summary>
        public const string AppName = "SpeedRunner";
        /// <summary>
        /// Window icon kept so ShowSuccessStatus can restore it after ReportProgressStep has
        /// cleared AppIcon.
        /// </summary>
        public static ImageSource SharedIcon;
        /// <summary>
        /// Set when the package carries no background image; RegisterUninstaller then leaves
        /// EstimatedSize unwritten.
        /// </summary>
        bool isUpgrade;

        public MainWindow()
        {
            // Initialize UI:
            InitializeComponent();
            // The icon is taken from the running installer executable and stored in three places
            // at once.
            this.Icon = SharedIcon = AppIcon = Interop.GetIcon(WF.Application.ExecutablePath, false);

            // A package without the background image is treated as an upgrade, and the option is
            // unchecked and hidden so it cannot be chosen.
            if (Utility.IsFileInResources("Background.jpg") == false)
            {
                isUpgrade = true;
                cbInstallBackground.IsChecked = false;
                cbInstallBackground.Visibility = Visibility.Collapsed;
            }

            // Without the packaged reference file the option is unchecked and hidden.
            if (Utility.IsFileInResources("Product Reference.cdi") == false)
            {
                cbInstallUserReference.IsChecked = false;
                cbInstallUserReference.Visibility = Visibility.Collapsed;
            }

            // Plugins are preselected only when a previous plugin deployment left its package in
            // the user's data folder; any error here leaves the checkbox at its default.
            try
            {
                  var appFolder = Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                               "SpeedRunner\\Plugins\\Applications" );
                  cbInstallPlugins.IsChecked = File.Exists( Path.Combine(appFolder, "TaskTracker.srp"));
            }
            catch{}
            
            // Waiting for ContentRendered lets the window show before a quiet install starts or
            // the cursor is moved.
            ContentRendered +=
                (a, e)=>
                {
                    // If silent deploy mode:
                    if (App.IsQuietMode)
                    {
                        // Quiet mode always skips the background and installs the reference file
                        // whenever it is packaged.
                        cbInstallBackground.IsChecked = false;
                        cbInstallUserReference.IsChecked = Utility.IsFileInResources("Product Reference.cdi");
                        InitiateInstallation();
                    }
                    // If regular deploy mode:
                    else
                    {
                        // Attach event handler on Install button to start the installation:
                        btnInstall.Click += (f, h)=> InitiateInstallation();

                        // Force the mouse cursor to move to the Install button:
                        Utility.MoveMouseCursorToControl(btnInstall);
                    }
                };
        }
        /// <summary>
        /// Enter starts the installation and Escape closes the window; both are handled here
        /// without passing the key to the base class.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            switch( e.Key )
            {
            case System.Windows.Input.Key.Return:
                InitiateInstallation();
                return;
            case System.Windows.Input.Key.Escape:
                Close();
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Runs on the UI thread. The checkbox values are read here because the worker thread
        /// started below must not touch controls; an unset IsChecked counts as false.
        /// </summary>
        void InitiateInstallation()
        {
            // The options panel is hidden once an installation starts, so Enter starts only one.
            if (pnlOptions.Visibility != Visibility.Visible) return;
            bool deployPlugins = cbInstallPlugins.IsChecked.GetValueOrDefault();
            bool deployUserReference = cbInstallUserReference.IsChecked.GetValueOrDefault();
            bool deployBackground = cbInstallBackground.IsChecked.GetValueOrDefault();

            pnlOptions.Visibility = Visibility.Collapsed;
            pnlProgress.Visibility = Visibility.Visible;

            // Deployment, file I/O and the waits below run on a thread-pool thread so the window
            // keeps animating.
            ThreadPool.QueueUserWorkItem((a)=> InstallSpeedRunner(deployPlugins, deployUserReference, deployBackground));
        }
        void InstallSpeedRunner(bool deployPlugins, bool deployUserReference, bool deployBackground)
        {
            // Fallback dialog title, used when reading the installed framework versions fails.
            string title = Properties.Resources.strNetFrameworkUpdate;
            string requiredVersion = Utility.NetFramework.RequiredVersion.ToString();
            #region Check for .Net Framework
            try
            {
                // When the version is merely too low, the dialog title shows the detected latest
                // version instead.
                title = Utility.NetFramework.LatestVersion.ToString();
                // A version that is too low is thrown so it takes the same failure path as an
                // error while reading versions. In that case the default title above is shown.
                if (Utility.NetFramework.LatestVersion < Utility.NetFramework.RequiredVersion)
                {
                    throw new ArgumentException();
                }
            }
            catch
            {
                ShowFailedStatus();
                // Invoke blocks until the message box is dismissed, so the framework installer
                // starts only after the user reads the message.
                Dispatcher.Invoke( delegate
                {
                    MsgBox.Show(string.Format(Properties.Resources.strInstallNetFramework46, requiredVersion),
                                title,
                                MsgBox.Icons.Error, 
                                MsgBox.Buttons.OK,
                                this);
                    // The framework installer is optional in the package. It is unpacked to the
                    // relative path dotNET.exe and started from there; any failure is ignored and
                    // the window still closes.
                    if( Utility.IsFileInResources("dotNET.exe") )
                    try
                    {
                        Utility.UnpackGZip("dotNET.exe", Utility.GetFile("dotNET.exe"));
                        DD::Process.Start("dotNET.exe");
                    }
                    catch{}
                    Close();
                });
                return;
            }
            #endregion

            try
            {
                #region Preparations
                // When the user declines to close running copies the window is already closed, so
                // the worker just returns.
                if (!CheckForRunningInstance(false)) return;
                ReportProgressStep();
                // Icon display runs on its own thread so its half-second pauses do not slow
                // deployment.
                new Thread(()=> ShowThirdpartyApps()).Start();
                #endregion

                #region Deploy musketeers
                DeployFiles(deployPlugins, deployUserReference, deployBackground);
                // Set after all files are written, so it replaces any earlier tint from a
                // wallpaper failure.
                Dispatcher.Invoke( ()=> pbProgress.Foreground = Brushes.ForestGreen );
                #endregion

                #region Register for uninstall
                RegisterUninstaller(deployPlugins, deployUserReference, deployBackground);
                #endregion

                #region Completing
                ShowSuccessStatus();
                Dispatcher.Invoke( ()=> this.Focus() );
                // The success state stays on screen for four seconds before the window closes.
                Thread.Sleep(4000);
                Dispatcher.Invoke( delegate
                {
                    Close();
                });
                #endregion
            }
            catch
            {
                // Any exception during deployment or registration lands here. The advice dialog
                // appears only on OS major version 6 or later; on older systems the window stays
                // open showing the failed status.
                ShowFailedStatus();
                if( Environment.OSVersion.Version.Major >= 6 )
                {
                    Dispatcher.Invoke( delegate
                    {
                        MsgBox.Show(Properties.Resources.strTryTurnOffUAC,
                                    Properties.Resources.strTurnOffUAC,
                                    MsgBox.Icons.Error, 
                                    MsgBox.Buttons.OK,
                                    this);
                        Close();
                    });
                }
            }
        }
        /// <summary>
        /// The first pass asks the windows to close; after two seconds it calls itself with kill
        /// set. This repeats until no process remains or the user answers No, which closes the
        /// window and returns false. The dialog is shown through Dispatcher.Invoke, which blocks
        /// this worker thread until the user answers.
        /// </summary>
        bool CheckForRunningInstance(bool kill = false)
        {
            // The returned Process objects are only handles; they are released with Close below
            // whichever branch is taken.
            var proc = DD::Process.GetProcessesByName(AppName);
            if (proc.Length > 0) // if a running instance is detected
            {
                MsgBox.Results answer = MsgBox.Results.No;
                Dispatcher.Invoke(delegate
                {
                    answer = MsgBox.Show(string.Format(Properties.Resources.strAskToCloseRunningInstance, AppName),
                                         Properties.Resources.strRunningAppInstanceDetected,
                                         MsgBox.Icons.Warn,
                                         MsgBox.Buttons.YesNo,
                                         this);
                });
                if (answer == MsgBox.Results.Yes)
                {
                    try
                    {
                        // Errors from closing or killing, such as a process that already exited,
                        // are ignored; the recursive check decides whether any copy remains.
                        if (kill) foreach (var p in proc) p.Kill();
                        else foreach (var p in proc) p.CloseMainWindow();
                    }
                    catch
                    {
                    }
                    foreach (var p in proc) p.Close();
                    // Gives the processes two seconds to exit before they are enumerated again;
                    // each pass that still finds a copy asks the user again.
                    Thread.Sleep(2000);
                    return CheckForRunningInstance(true);    // recursively kill them
                }
                else
                {
                    foreach (var p in proc) p.Close();
                    Dispatcher.Invoke(delegate
                    {
                        Close();
                    });
                    return false;
                }
            }
            // Reached only once no copy is running, so the label changes just before files are
            // touched.
            Dispatcher.Invoke(()=> lblAction.Text = Properties.Resources.strDeploying);
            return true;
        }
        void DeployFiles(bool deployPlugins, bool deployUserReference, bool deployBackground)
        {
            // Target folder and per-user data folder are both created before anything is deleted
            // or moved.
            var strTargetLocation = GetTargetLocation();
            var strStoreFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName);
            Utility.CreateFolder(strStoreFolder);

            #region Demolish old deployment
            // On an existing deployment, listed files and folders are removed, and the Cache,
            // Plugins and Resources folders are moved out of the program folder into the per-user
            // data folder.
            if( Directory.Exists(strTargetLocation) )
            {
                Utility.DeleteFiles(Path.Combine(strTargetLocation, "Cache\\icons.bit"));
                Utility.DeleteFiles(Path.Combine(strTargetLocation, "taltetix.dll"));
                Utility.DeleteFiles(Path.Combine(strTargetLocation, "SpeedCore.dll"));
                Utility.DeleteFolder(Path.Combine(strTargetLocation, "ru"));
                Utility.DeleteFolder(Path.Combine(strTargetLocation, "nl"));
                Utility.DeleteFolder(Path.Combine(strTargetLocation, "Local"));

                // The installer copy in the per-user cache is deleted before the old program Cache
                // folder is moved there.
                Utility.DeleteFiles(Path.Combine(strStoreFolder, "Cache\\SpeedRunner Installer.exe"));
                Utility.MoveFolder(Path.Combine(strTargetLocation, "Cache"), Path.Combine(strStoreFolder,"Cache"));
                Utility.MoveFolder(Path.Combine(strTargetLocation, "Plugins"), Path.Combine(strStoreFolder,"Plugins"));
                Utility.MoveFolder(Path.Combine(strTargetLocation, "Resources"), Path.Combine(strStoreFolder, "Resources"));
            }
            #endregion

            #region Deploying
            Utility.CreateFolder(strTargetLocation);
            string finalPath = Path.Combine(strTargetLocation, "SpeedRunner.exe");
            // The executable is stored gzip-compressed in resources; each optional item that is
            // skipped still reports a step so the bar advances by the same amount.
            DeployGZip(strTargetLocation, "SpeedRunner.exe");
            #region deploy Product Reference.cdi
            if( deployUserReference ) DeployFile( strTargetLocation, "Product Reference.cdi" );
            else ReportProgressStep();
            #endregion
            #region deploy Background
            if (deployBackground)
            {
                // Give a chance to downgrade the wallpaper quality
                try 
                { 
                    // The image is first written in full to the program folder, then read back to
                    // build the cached copy.
                    DeployFile( strTargetLocation, "Background.jpg" );

                    var byteArray = File.ReadAllBytes( Path.Combine(strTargetLocation, "Background.jpg") );
                    using( var bm = Utility.ToImage(byteArray) )
                    {
                        // Downscaling happens only above 1.2 times the scaled screen width. At
                        // width 1920 and scale 1.0 the limit is 2304: a 3840-pixel image is passed
                        // to GetThumbnail with size 1920 and re-encoded as PNG, while a 2200-pixel
                        // image keeps its original bytes.
                        if (bm.Width > (int)(SystemParameters.PrimaryScreenWidth*Interop.DisplayScale*1.2))
                        using( var thumb = Utility.GetThumbnail(bm, (int)(SystemParameters.PrimaryScreenWidth*Interop.DisplayScale)) )
                        byteArray = Utility.ToByteArray(thumb, ImageFormat.Png);
                    }
                    Utility.CreateFolder(Path.Combine(strStoreFolder, "Cache"));
                    // Cache record layout: one type byte, the data length as a 4-byte integer from
                    // BinaryWriter, then the image bytes.
                    using( var fs = File.Create(Path.Combine(strStoreFolder, "Cache\\themeimg.bit")) )
                    using( var bw = new BinaryWriter(fs) )
                    {   bw.Write((byte)Utility.BIT.ThemeWallpaper);
                        bw.Write(byteArray.Length);
                        bw.Write(byteArray, 0, byteArray.Length);
                    }
                }
                catch 
                {
                    // Any wallpaper failure only tints the bar; the installation continues.
                    Dispatcher.Invoke( ()=> pbProgress.Foreground = Brushes.Tomato );
                }
            }
            else ReportProgressStep();
            #endregion
            #region deploy Resources
            // Resources and Plugins live under the per-user data folder, not the program folder,
            // matching where the old folders were moved.
            string resources = Path.Combine(strStoreFolder, "Resources"),
                   plugins = Path.Combine(strStoreFolder, "Plugins");
            Utility.CreateFolder(resources);
            Utility.CreateFolder(plugins);

            string applications = Path.Combine(plugins, "Applications");
            string extensions   = Path.Combine(plugins, "Extensions");
            string widgets      = Path.Combine(plugins, "Widgets");
            Utility.CreateFolder(applications);
            Utility.CreateFolder(extensions);
            Utility.CreateFolder(widgets);

            // Remove deprecated plugins:
            Utility.DeleteFiles( Path.Combine(extensions, "ProcessExplorer.dll")
                               , Path.Combine(extensions, "ProcessExplorer.srp")
                               , Path.Combine(extensions, "RegExplorer.dll")
                               , Path.Combine(extensions, "RegExplorer.srp")
                               , Path.Combine(extensions, "ServiceExplorer.dll")
                               , Path.Combine(extensions, "ServiceExplorer.srp")
                               , Path.Combine(extensions, "DriverExplorer.dll")
                               , Path.Combine(extensions, "DriverExplorer.srp")
                               , Path.Combine(extensions, "WmpControl.dll")
                               , Path.Combine(extensions, "WmpControl.srp")
                               , Path.Combine(extensions, "MessageFilterExt.dll")
                               , Path.Combine(extensions, "MessageFilterExt.srp")
                               );
            // Removes plugins with these names from earlier deployments before any new plugin is
            // written, whether or not plugins are selected.
            Utility.DeleteFiles( Path.Combine(applications, "Calculator.dll")
                               , Path.Combine(applications, "Calculator.srp")
                               , Path.Combine(applications, "NotesApp.dll")
                               , Path.Combine(applications, "NotesApp.srp")
                               , Path.Combine(applications, "RssStream.dll")
                               , Path.Combine(applications, "RssStream.srp")
                               );
            // Deploy third-party plugins
            if (deployPlugins)
            {
                // This branch reports six steps: three plugins, the language cache and two
                // dictionaries, each counted even when absent. The else branch below reports the
                // same six at once.
                DeployPlugin(applications, "TaskTracker.dll", "VehicleTripCalc.dll");
                DeployPlugin(widgets, "YearClock.dll");
                #region Deploy language cache
                // The language cache is optional in the package; when absent only a step is
                // reported.
                if( Utility.IsFileInResources("langcache.bit") )
                    DeployFile( resources, "langcache.bit" );
                else
                    ReportProgressStep();
                #endregion

                #region Deploy SpellCheck packages
                // The dictionaries folder under Resources is created only when at least one
                // dictionary is packaged.
                string dictionaries = Path.Combine(resources, "SpellDics");
                // Each dictionary is unpacked only when packaged; CreateFolder is called for each
                // in case only one is present.
                if (Utility.IsFileInResources("en.dic"))
                {
                    Utility.CreateFolder(dictionaries);
                    DeployGZip(dictionaries, "en.dic");
                }
                else ReportProgressStep();

                if (Utility.IsFileInResources("ru.dic"))
                {
                    Utility.CreateFolder(dictionaries);
                    DeployGZip(dictionaries, "ru.dic");
                }
                else ReportProgressStep();
                #endregion
            }
            // Otherwise progress bar need to be corrected
            else ReportProgressStep(6);
            #endregion
            #endregion

            #region create desktop shortcut
            // After the shortcut is made, the new executable is started unless a top-level window
            // with the title checked below exists; the returned Process handle is closed at once.
            ShellLink.CreateLinkOnDesktop(AppName, "SpeedRunner file manager", finalPath);
            #endregion

            #region start deployed instance
            // Launch the executable...
            if (Interop.FindWindow(null, "Windows App Certification Kit") == IntPtr.Zero)
            DD::Process.Start(finalPath).Close();
            #endregion
        }
        void RegisterUninstaller(bool deployPlugins, bool deployUserReference, bool deployBackground)
        {
            string targetLocation = GetTargetLocation();
            string executable = Path.Combine(targetLocation, "SpeedRunner.exe");
            #region Register for uninstall
            // The entry is written under the current user's hive, so writing it does not require
            // machine-wide access; the using block closes the key.
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SpeedRunner"))
            {
                regKey.SetValue("NoModify", 1, RegistryValueKind.DWord);
                regKey.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                regKey.SetValue("Language", 0, RegistryValueKind.DWord);
                // The program list reads it as a yyyyMMdd string.
                regKey.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture), RegistryValueKind.String);
                // Uninstalling runs the installed executable with the removeapp argument.
                regKey.SetValue("UninstallString", executable + " removeapp", RegistryValueKind.String);
                regKey.SetValue("InstallLocation", targetLocation, RegistryValueKind.String);
                if( isUpgrade == false )
                {
                    // Sizes are summed and multiplied by 1024 with the fraction dropped. Base only
                    // gives (int)(1.9*1024) = 1945; all three options give (int)(15.3*1024) =
                    // 15667.
                    regKey.SetValue("EstimatedSize", (int)((1.9 + (deployUserReference? 4.7:0) + (deployBackground? 2.2 : 0)  + (deployPlugins? 6.5 : 0))*1024), RegistryValueKind.DWord);
                }
                regKey.SetValue("DisplayName", "SpeedRunner File Manager", RegistryValueKind.String);
                regKey.SetValue("DisplayIcon", executable, RegistryValueKind.String);
                regKey.SetValue("DisplayVersion", "6.3.41", RegistryValueKind.String);
                regKey.SetValue("Version", "6.3.41", RegistryValueKind.String);
                regKey.SetValue("VersionMajor",6, RegistryValueKind.DWord);
                regKey.SetValue("VersionMinor",3, RegistryValueKind.DWord);
                regKey.SetValue("Publisher", "taltetix Corp.", RegistryValueKind.String);
                regKey.SetValue("Contact", "contacts@taltetix.com", RegistryValueKind.String);
                regKey.SetValue("URLInfoAbout", "http://taltetix.com", RegistryValueKind.String);
            }
            // Registration counts as one progress step, after all deployment steps.
            ReportProgressStep();
            #endregion
        }
        void ShowThirdpartyApps()
        {
            #region Extract browser icon
            // An empty temporary file with a given extension is created only so its associated
            // program can be looked up, and is deleted afterwards.
            string tempFolder = Path.GetTempPath();
            string pathToApp;
            try
            {
                string fileToOpen = Path.Combine(tempFolder, Path.GetRandomFileName()+".html");
                File.WriteAllBytes(fileToOpen, new byte[0]);
                pathToApp = Interop.GetAssociatedApplication(fileToOpen);
                var appIcon = Interop.GetIcon(pathToApp);
                File.Delete(fileToOpen);
                if (appIcon!=null)
                {
                    ShowThirdpartyApp(appIcon);
                    Thread.Sleep(500);
                }
            }
            catch {}
            #endregion

            #region Extract music player icon
            // The media player icon is shown only when its executable exists at this path under
            // Program Files.
            pathToApp = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            pathToApp = Path.Combine(pathToApp, @"Windows Media Player\wmplayer.exe");
            try
            {
                ImageSource appIcon = File.Exists(pathToApp) ? Interop.GetIcon(pathToApp) : null;
                if (appIcon!=null)
                {
                    ShowThirdpartyApp(appIcon);
                    Thread.Sleep(500);
                }
            }
            catch {}
            #endregion

            #region Extract archiver icon
            try
            {
                string fileToOpen = Path.Combine(tempFolder, Path.GetRandomFileName()+".rar");
                File.WriteAllBytes(fileToOpen, new byte[0]);
                pathToApp = Interop.GetAssociatedApplication(fileToOpen);
                // The archiver icon is shown only when the associated program's path contains the
                // name checked here, ignoring case; any exception skips this icon.
                var appIcon = (pathToApp.IndexOf("WinRAR", StringComparison.OrdinalIgnoreCase) >= 0) ? 
                              Interop.GetIcon(pathToApp) : null;
                File.Delete(fileToOpen);
                if (appIcon!=null)
                {
                    ShowThirdpartyApp(appIcon);
                }
            }
            catch {}
            #endregion
        }
        string GetTargetLocation()
        {
            // A trailing backslash is trimmed before appending " (x86)", so C:\Program Files
            // becomes C:\Program Files (x86). That folder is chosen only if the vendor and
            // application subfolder already exists there.
            string programFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            // Prefer an existing deployment in Program Files (x86)
            string targetLocation = Path.Combine(
                programFilesFolder.TrimEnd('\\')+" (x86)",
                "taltetix Corp\\"+AppName);
            // otherwise use Program Files:
            if (!Directory.Exists(targetLocation))
                targetLocation = Path.Combine(programFilesFolder,
                "taltetix Corp\\"+AppName);
            // Both DeployFiles and RegisterUninstaller call this, so they agree on the folder as
            // long as its existence does not change between the calls.
            return targetLocation;
        }
        #region UI update helpers
        /// <summary>
        /// Restores the title and icon that ReportProgressStep cleared, hides the bar and restarts
        /// the label blink with a slow two-second cycle.
        /// </summary>
        void ShowSuccessStatus()
        {
            Dispatcher.Invoke( delegate
            {
                SetTitle( Properties.Resources.strTitle );
                AppIcon = SharedIcon;
                pbProgress.Visibility = Visibility.Hidden;
                Animations.Storyboard.Stop();
                lblAction.Text = Properties.Resources.strSuccess;
                lblAction.Foreground = Brushes.ForestGreen;
                ActionShadow.Color = Colors.ForestGreen;
                BlinkAnimation.Duration = new Duration(new TimeSpan(0,0,2));
                Animations.Storyboard.Begin(lblAction);
            });
        }
        /// <summary>
        /// Leaves the bar visible and tinted, and blinks the red label fast with a 200-millisecond
        /// cycle.
        /// </summary>
        void ShowFailedStatus()
        {
            Dispatcher.Invoke( delegate
            {
                pbProgress.Foreground = Brushes.Tomato;
                Animations.Storyboard.Stop();
                lblAction.Text = Properties.Resources.strFailed;
                lblAction.Foreground = Brushes.Red;
                ActionShadow.Color = Colors.Red;
                BlinkAnimation.Duration = new Duration(new TimeSpan(0,0,0,0, 200));
                Animations.Storyboard.Begin(lblAction);
            });
        }
        /// <summary>
        /// Adds a 48-pixel icon to the apps panel and fades its opacity from 0 to 1 over one
        /// second; callable from any thread since it goes through Invoke.
        /// </summary>
        void ShowThirdpartyApp(ImageSource appIcon)
        {
            Dispatcher.Invoke( delegate
            {
                // Create inner image control object
                Image img = new Image()
                {   Source = appIcon, Width = 48,
                    Height = 48, Stretch = Stretch.Uniform,
                    StretchDirection = StretchDirection.DownOnly,
                    HorizontalAlignment = HorizontalAlignment.Left, 
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 4, 2, 0)
                };
                DoubleAnimation anim = new DoubleAnimation (0.0, 1.0, new Duration(new TimeSpan(0,0,1)));
                anim.By = 0.01;
                Storyboard.SetTarget(anim, img);
                Storyboard.SetTargetProperty(anim, new PropertyPath("Opacity"));
                Storyboard story = new Storyboard();
                story.Children.Add(anim);
                pnlApps.Children.Add(img);
                img.BeginStoryboard(story);
            });
        }
        /// <summary>
        /// Blocks the worker until the UI thread applies the step. Each step clears the title and
        /// app icon and adds steps to the bar value.
        /// </summary>
        void ReportProgressStep(int steps = 1)
        {
            Dispatcher.Invoke( delegate
            {
                SetTitle("");
                AppIcon = null;
                pbProgress.Visibility = Visibility.Visible;
                pbProgress.Value += steps;
            });
        }
        #endregion

        #region Deployment helpers
        /// <summary>
        /// Resources are named with .dll, but each is written under the same name with .dll
        /// replaced by .srp, so TaskTracker.dll is saved as TaskTracker.srp. One step is reported
        /// per file.
        /// </summary>
        void DeployPlugin(string folder, params string[] files)
        {
            foreach( var fname in files )
            {
                var dllFile = Path.Combine(folder, fname);
                var srpFile = Path.Combine(folder, fname.Replace(".dll",".srp"));

                // Remove incompatible DLL version
                if (File.Exists(dllFile)) File.Delete(dllFile);
                // Deploy compatible SRP version
                File.WriteAllBytes(srpFile, Utility.GetFile(fname));
                ReportProgressStep();
            }
        }
        /// <summary>
        /// Each resource is decompressed into the file of the same name in folder, and one step is
        /// reported per file.
        /// </summary>
        void DeployGZip(string folder, params string[] files)
        {
            foreach(var file in files)
            {   Utility.UnpackGZip( Path.Combine(folder, file), Utility.GetFile(file) );
                ReportProgressStep();
            }
        }
        /// <summary>
        /// Each resource's bytes are written unchanged to the file of the same name in folder,
        /// overwriting any existing file, and one step is reported per file.
        /// </summary>
        void DeployFile(string folder, params string[] files)
        {
            foreach(var file in files)
            {   File.WriteAllBytes( Path.Combine(folder, file), Utility.GetFile(file) );
                ReportProgressStep();
            }
        }
        #endregion
    }
}
