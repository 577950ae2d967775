/*
 * A calibration plug-in's access to a device's coefficients.
 */
using System.Threading.Tasks;

namespace CalibrationUtilityTool.Interaction.CalibrationUtils
{
    public interface ICalibrationUtility
    {
        /// <summary>
        /// Writes back coefficients as ICalibrationCase.SaveAllCalibrationParameters gave them.
        /// </summary>
        Task WriteAllCalibrationParameter(byte[] data);
    }
}
