using System.Collections.Generic;
using System.Linq;
using Evvotia_V5_Core_Api_CoreWrapper;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Implements a query result
    /// </summary>
    public class QueryResult : IQueryResult
    {
        // all vehicles matching the criteria
        private List<Vehicle> _vehicles = new List<Vehicle>();

        /// <summary>
        /// The list is replaced by the internal constructor; this one keeps an empty list.
        /// </summary>
        private QueryResult()
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryResult"/> class.
        /// </summary>
        /// <param name="vehicles">
        /// The vehicles.
        /// </param>
        internal QueryResult(List<Vehicle> vehicles)
        {
            // The given list is stored as-is, not copied, so changes the caller makes to it show
            // up in Vehicles.
            this._vehicles = vehicles;
        }

        #region IQueryResult Implementation

        /// <summary>
        /// Gets a reference to the Query object, used to generate this QueryResult
        /// </summary>
        public IQuery ParentQuery { get; protected internal set; }
        
        /// <summary>
        /// Gets the collections of vehicles.
        /// </summary>
        public IEnumerable<IVehicle> Vehicles
        {
            get
            {   
                return this._vehicles;
            }
        }

        /// <summary>
        /// Gets or sets the vehicle that is set as Benchmark.
        /// </summary>
        public IVehicle BenchmarkVehicle
        {
            get
            {
                IVehicle value = null;
                // The benchmark is held by the engine, not by this result, so it is read again on
                // every get.
                int vehicleIndex = VehicleCoreWrapper.GetBenchmark();
                if (_vehicles != null)
                {
                    // Null when the benchmark index matches no vehicle in this result.
                    value = _vehicles.FirstOrDefault(x => x.Index == vehicleIndex);
                }

                return value;
            }

            set
            {
                // Zero is sent when the benchmark is cleared with null.
                int vehicleIndex = 0;

                if (value != null)
                {
                    vehicleIndex = value.Index;
                }

                VehicleCoreWrapper.SetBenchmark(vehicleIndex);
            }
        }

        /// <summary>
        /// Gets a value whether the build process is running automatically.
        /// </summary>        
        public bool AutoBuild()
        {
            return VehicleCoreWrapper.AutomaticBuild();
        }
        
        /// <summary>
        /// Refreshes the result data.
        /// </summary>
        internal void Refresh()
        {
            // Vehicles are refreshed only once a parent query has been assigned.
            if (this.ParentQuery != null)
            {
                this._vehicles.ForEach(v =>
                        {
                            v.Refresh();
                        });
            }
        }

        /// <summary>
        /// Gets the run state of the query result <see cref="Interface.Query_RunState"/>
        /// </summary>
        public Interface.Query_RunState RunState { get; internal set; }

        #endregion
    }
}
