// Stand-in for the SpeedRunner host's vehicle trip feature (assembly SpeedCore), written from the
// VehicleTripCalc plugin's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace taltetix.SpeedRunner.Core.Features.VehicleInfo
{
    public enum FuelConsumptionStatus
    {
        Excellent,
        Good,
        Satisfactory,
        Poor
    }

    public class VehicleTripRecord
    {
        private const double KilometersPerMile = 1.609344;
        private const double LitersPerGallon = 3.785411784; // US gallon

        private VehicleTripRecord(double kilometers, double liters, DateTime timestamp)
        {
            Kilometers = kilometers;
            Liters = liters;
            Timestamp = timestamp;
        }

        public double Kilometers { get; }

        public double Liters { get; }

        public DateTime Timestamp { get; }

        /// <summary>
        /// One-based position in the history that holds the record.
        /// </summary>
        public uint Index { get; internal set; }

        /// <summary>
        /// From litres per 100 km: up to 5 excellent, up to 7 good, up to 10 satisfactory, more
        /// poor.
        /// </summary>
        public FuelConsumptionStatus FuelConsumption
        {
            get
            {
                var litersPer100Km = Liters * 100 / Kilometers;
                return litersPer100Km <= 5 ? FuelConsumptionStatus.Excellent
                     : litersPer100Km <= 7 ? FuelConsumptionStatus.Good
                     : litersPer100Km <= 10 ? FuelConsumptionStatus.Satisfactory
                     : FuelConsumptionStatus.Poor;
            }
        }

        public static VehicleTripRecord FromKmAndLiters(double kilometers, double liters, DateTime timestamp) => new VehicleTripRecord(kilometers, liters, timestamp);

        public static VehicleTripRecord FromMilesAndLiters(double miles, double liters, DateTime timestamp) => FromKmAndLiters(miles * KilometersPerMile, liters, timestamp);

        public static VehicleTripRecord FromKmAndGallons(double kilometers, double gallons, DateTime timestamp) => FromKmAndLiters(kilometers, gallons * LitersPerGallon, timestamp);

        public static VehicleTripRecord FromMilesAndGallons(double miles, double gallons, DateTime timestamp) => FromKmAndLiters(miles * KilometersPerMile, gallons * LitersPerGallon, timestamp);
    }

    public class VehicleTripHistory
    {
        private readonly List<VehicleTripRecord> tripRecords = new List<VehicleTripRecord>();

        /// <summary>
        /// A new array on every read, so a grid that is given it again shows the change.
        /// </summary>
        public VehicleTripRecord[] TripRecords => tripRecords.ToArray();

        public void AddTripRecords(params VehicleTripRecord[] records)
        {
            AddTripRecords((IEnumerable<VehicleTripRecord>)records);
        }

        /// <summary>
        /// All or nothing: the sequence is read whole before any record is added.
        /// </summary>
        public void AddTripRecords(IEnumerable<VehicleTripRecord> records)
        {
            tripRecords.AddRange(records.ToArray());
            Renumber();
        }

        public void RemoveTripRecordAt(int index)
        {
            tripRecords.RemoveAt(index);
            Renumber();
        }

        public override string ToString()
        {
            var kilometers = tripRecords.Sum(record => record.Kilometers);
            var liters = tripRecords.Sum(record => record.Liters);
            var litersPer100Km = kilometers > 0 ? liters * 100 / kilometers : 0;
            return $"Trips: {tripRecords.Count}, distance: {kilometers:0.##} km, fuel: {liters:0.##} L, average consumption: {litersPer100Km:0.##} L/100 km";
        }

        private void Renumber()
        {
            for (var i = 0; i < tripRecords.Count; i++)
            {
                tripRecords[i].Index = (uint)(i + 1);
            }
        }
    }
}
