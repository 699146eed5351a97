/*
 * Numeric identifiers for the parts of a binary IMU file header.
 */
namespace Brimeto.Rw.Core.IMU.BinaryHeaders
{
    /// <summary>
    /// Specify the part id for the header part.
    /// This can be red in while parsing the header to interpret the data.
    /// 
    /// Depending on the IMU device some of the parts are optional or not available.
    /// 
    /// The id does not tell if the part is necessary or not.
    /// </summary>
    public enum ImuBinaryHeaderPartId
    {
        Metadata = 0x01,
        ConfigMsg = 0x02,
        VersionInfos = 0x03,
        LevelingData = 0x04,
        FrequencyFilterConfiguration = 0x05,
        CalibrationHighPrecision = 0x06,
        /// <summary>
        /// Sits apart at 0xA1, which is 161, while the other parts run consecutively from 0x01 to
        /// 0x06.
        /// </summary>
        BeginDataLitef146 = 0xA1,
        METADATA = Metadata,
        CONFIG_MESSAGE = ConfigMsg,
        VERSION_INFOS = VersionInfos,
        LEVELING = LevelingData,
        FREQUENCY_FILTER_CONFIGRUATION = FrequencyFilterConfiguration,
        IMU_CALIBRATION_HP = CalibrationHighPrecision,
        IMU_RAWDATA = BeginDataLitef146,
    }
}
