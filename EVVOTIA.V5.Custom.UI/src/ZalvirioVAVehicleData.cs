namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// A row of the vehicle grid, the same as VehicleData.
    /// </summary>
    public class ZalvirioVAVehicleData : VehicleData
    {
        public ZalvirioVAVehicleData(int Index)
            : base(Index)
        {
        }
    }
}
