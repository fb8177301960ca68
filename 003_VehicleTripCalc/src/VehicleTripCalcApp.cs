/*
 * Tracks vehicle trips (distance and fuel) in one static VehicleTripHistory that every instance
 * shares, and persists it as gzip-compressed text in the cache directory. Initialize hands Load to
 * Delay at below-normal priority, SessionBegin binds the grid and stats text, SessionEnd hands
 * Save to Delay and Shutdown saves at once. The add handler reads the length and fuel boxes and
 * builds a record with the factory that matches the selected units, while the delete handler
 * removes a record by its button's tag. Rows are colored by the record's fuel consumption status.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using taltetix.FastCode;
using taltetix.SpeedRunner.Core;
using taltetix.SpeedRunner.Core.Data;
using taltetix.SpeedRunner.Core.Data.Entities;
using taltetix.SpeedRunner.Core.Features.VehicleInfo;
using taltetix.SpeedRunner.Core.SDK.Applications;
using taltetix.SpeedRunner.Core.UI.Windows;
using static taltetix.SpeedRunner.Core.CoreTools;
using static taltetix.SpeedRunner.Core.Features.VehicleInfo.VehicleTripRecord;
using static taltetix.SpeedRunner.Core.TaskPool;
using static taltetix.SpeedRunner.Core.UI.Windows.MsgBox;

namespace VehicleTripCalc
    {
    public partial class VehicleTripCalcApp : taltetix.SpeedRunner.Core.SDK.Applications.Application
        {
        // Member Variables
        private const String ItemSeparator = "▪";
        /// <summary>
        /// Each record is stored as kilometers, liters and timestamp ticks joined by this
        /// separator, and ItemSeparator is written after every record, including the last.
        /// </summary>
        private const String ItemPartSeparator = "|";
        private static readonly String StoreFile = Path.Combine(Constants.PathToCacheHome, "vehicle-trip.bit");
        /// <summary>
        /// Load adds to this history and never clears it, so records already in it stay and the
        /// loaded ones are added to them.
        /// </summary>
        private static VehicleTripHistory VehicleTrip = new VehicleTripHistory();

        //
        // Application
        //

        public override String AppName
            {
            get
                {
                return "Vehicle Trip Calculator";
                }
            }

        public override String AppDescription
            {
            get
                {
                return "Simple application to track the vehicle trip stats.";
                }
            protected set
                {
                base.AppDescription = value;
                }
            }

        public override taltetix.SpeedRunner.Core.SDK.Applications.AppCategory Category
            {
            get
                {
                return taltetix.SpeedRunner.Core.SDK.Applications.AppCategory.Utility;
                }
            }

        public override taltetix.SpeedRunner.Core.SDK.Applications.LayoutStrategy LayoutMode
            {
            get
                {
                return taltetix.SpeedRunner.Core.SDK.Applications.LayoutStrategy.StackedApp;
                }
            }

        //
        // Methods: Ctor
        //

        public VehicleTripCalcApp()
            {
            InitializeComponent();
            }

        //
        // Method: Application Lifecycle
        //

        public override void Initialize()
            {
            // Loading is handed to Delay instead of being run here, so the history may still be
            // empty when the first session begins.
            Delay(Load, TaskPriority.BelowNormal);
            }

        public override void SessionBegin()
            {
            ShowTripRecords();
            }

        public override void SessionEnd()
            {
            // SessionEnd hands the save to Delay, while Shutdown below calls Save directly so the
            // history is written before the application closes.
            Delay(Save, TaskPriority.BelowNormal);
            }

        public override void Shutdown()
            {
            Save();
            }

        //
        // Methods: Local IO
        //

        private void Load()
            {
            try
                {
                // Any failure, including a missing file on first run, is only logged. Unlike a
                // failed save, the user is not told. A malformed record is logged and skipped, so
                // the others still load and the next save keeps them.
                using (var fileStream = File.OpenRead(StoreFile))
                using (var gzipStream = new GZipStream(fileStream, CompressionMode.Decompress))
                using (var streamReader = new StreamReader(gzipStream))
                    VehicleTrip.AddTripRecords(
                        streamReader
                            .ReadToEnd()
                            .Split(ItemSeparator, true, true)
                            .Select(tripRecImage => tripRecImage.Split(ItemPartSeparator, true, true))
                            .Select(tripRecData =>
                                {
                                try
                                    {
                                    // Save always writes kilometers and liters, whatever units the
                                    // user entered, so FromKmAndLiters is the only factory needed
                                    // here. A record with fewer than three parts throws on
                                    // indexing and ends up in the catch below.
                                    return VehicleTripRecord.FromKmAndLiters(tripRecData[0].ToDouble(), tripRecData[1].ToDouble(), new DateTime(tripRecData[2].ToLong()));
                                    }

                                catch (Exception ex)
                                    {
                                    WriteErrorLogAsync(ex);
                                    // A null marks a bad record, and the Where below drops it so
                                    // the remaining records still load.
                                    return null;
                                    }
                                })
                            .Where(tripRecord => !(tripRecord is null))
                    );
                }

            catch (Exception ex)
                {
                WriteErrorLogAsync(ex);
                }
            }

        private void Save()
            {
            try
                {
                // File.Create truncates any existing file, so every save rewrites the whole
                // history from VehicleTrip.TripRecords.
                using (var fileStream = File.Create(StoreFile))
                using (var gzipStream = new GZipStream(fileStream, CompressionMode.Compress))
                using (var streamWriter = new StreamWriter(gzipStream))
                    foreach (VehicleTripRecord tripRecord in VehicleTrip.TripRecords)
                        {
                        // For example, a trip of 120.5 km using 8 L is written as "120.5|8|"
                        // followed by its timestamp ticks, and then "▪".
                        streamWriter.Write($"{tripRecord.Kilometers}{ItemPartSeparator}{tripRecord.Liters}{ItemPartSeparator}{tripRecord.Timestamp.Ticks}");
                        streamWriter.Write(ItemSeparator);
                        }
                }

            catch (Exception ex)
                {
                // Unlike load failures, a save failure is logged synchronously and the user is
                // also told through the message queue.
                WriteErrorLog(ex);
                MessageQueue.AddMessage("Vehicle Trip Calculator: Vehicle trip history save failed.", MessageType.SDK, MessageSeverity.Error);
                }
            }

        //
        // Methods: Logic
        //

        private void ShowTripRecords()
            {
            // Assigning ItemsSource again each time refreshes the grid after an add or a delete,
            // and the stats line comes from the history's ToString.
            dgTripRecords.ItemsSource = VehicleTrip.TripRecords;
            tbStats.Text              = VehicleTrip.ToString();
            }

        private void OnAddTripRecord(Object sender = null, RoutedEventArgs e = null)
            {
            try
                {
                // The combined tags of the two dropdowns pick the conversion. A length tag "M" and
                // a fuel tag "G" give "MG", which selects FromMilesAndGallons. If either dropdown
                // has no selection, the cast or the Tag access throws and the catch below handles
                // it.
                String       convDesig     = ((ComboBoxItem)ddlLengthUnit.SelectedValue).Tag.ToString() + ((ComboBoxItem)ddlFuelUnit.SelectedValue).Tag.ToString();
                Double       length        = tbLength.Text.ToDouble();
                Double       fuel          = tbFuel.Text.ToDouble();
                VehicleTripRecord tripRecord = null;

                switch (convDesig)
                    {
                    case "KL": tripRecord = FromKmAndLiters    (length, fuel, DateTime.Now); break;
                    case "ML": tripRecord = FromMilesAndLiters (length, fuel, DateTime.Now); break;
                    case "KG": tripRecord = FromKmAndGallons   (length, fuel, DateTime.Now); break;
                    case "MG": tripRecord = FromMilesAndGallons(length, fuel, DateTime.Now); break;
                    }

                // A tag combination that no case matches leaves tripRecord null, so nothing is
                // added, but the inputs are still cleared.
                if (!(tripRecord is null))
                    VehicleTrip.AddTripRecords(tripRecord);

                // The inputs are cleared only after both values parse, so after an error the user
                // still sees what they typed.
                tbLength.Text = tbFuel.Text = String.Empty;

                ShowTripRecords();
                }

            catch (Exception ex)
                {
                WriteErrorLog(ex);
                // Any failure in this handler, whether parsing or the dropdown selection, gets the
                // same "Invalid data format." message.
                Show("Invalid data format.", "Error", Icons.Error);
                }
            }

        private void OnDeleteTripRecord(Object sender = null, RoutedEventArgs e = null)
            {
            try
                {
                // The boxed tag has to be unboxed as UInt32 before the cast to Int32, and a tag of
                // any other type throws. Tags are one-based, so a tag of 3 removes index 2. A
                // failed delete is only logged, without telling the user.
                VehicleTrip.RemoveTripRecordAt((Int32)(UInt32)((Button)sender).Tag - 1);
                ShowTripRecords();
                }

            catch (Exception ex)
                {
                WriteErrorLogAsync(ex);
                }
            }

        private void OnTripRecordRowLoading(object sender, DataGridRowEventArgs e)
            {
            VehicleTripRecord record = e.Row.Item as VehicleTripRecord;
            if (record is null)
                return;

            // A status that no case names leaves the row background unchanged.
            switch (record.FuelConsumption)
                {
                case FuelConsumptionStatus.Excellent:   e.Row.Background = System.Windows.Media.Brushes.LawnGreen;  break;
                case FuelConsumptionStatus.Good:        e.Row.Background = System.Windows.Media.Brushes.GreenYellow; break;
                case FuelConsumptionStatus.Satisfactory:e.Row.Background = System.Windows.Media.Brushes.Gold;        break;
                case FuelConsumptionStatus.Poor:        e.Row.Background = System.Windows.Media.Brushes.LightSalmon; break;
                }
            }

        private void OnTripRecordGridUnfocused(object sender, RoutedEventArgs e)
            {
            // The selection is cleared whenever the grid loses focus, so no highlighted row stays
            // behind.
            dgTripRecords.UnselectAll();
            }
        }
    }
