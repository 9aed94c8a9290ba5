/*
 * Equipment groups used in software compatibility queries, passed as equipmentType to
 * ISwCompatibilityDBReader.GetCompatibles. The nine groups cover control, safety, encoder,
 * fieldbus, IO extension, remote monitoring and memory parts, and each Description equals its
 * member name.
 */
using System.ComponentModel;

namespace FirmwareManager.SwCompatibility.DbModels
{
    public enum EquipmentGroup
    {
        [Description("ControlUnit")]
        ControlUnit,
        [Description("ControlPanel")]
        ControlPanel,
        [Description("SafetyModule")]
        SafetyModule,
        [Description("EncoderModule")]
        EncoderModule,
        [Description("FieldbusModule")]
        FieldbusModule,
        [Description("IOExtensionModule")]
        IOExtensionModule,
        [Description("RemoteMonitoring")]
        RemoteMonitoring,
        [Description("ControlBoard")]
        ControlBoard,
        [Description("MemoryUnit")]
        MemoryUnit
    }
}
