/*
 * Extension helpers turn a connected Device into CalibrationEntity records and turn an entity into
 * display text. A device whose communication offers an ICalibrationContainerService is represented
 * by one container entity per container. Any other device is represented by a single device
 * entity. Protocol names containing "modbus" in any letter case collapse to "Modbus", and
 * CreateCalibrationEntity relies on that to choose the entity type from a protocol name.
 */
using System.Linq;
using CalibrationUtilityTool.CommonObject;
using CalibrationUtilityTool.CommonObject.Services;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.Localization.Properties;

namespace CalibrationUtilityTool.Common {
    internal static class CalibrationEntityHelper {
        /// <summary>
        /// All device entities share one resource text. A container shows its title, or a formatted
        /// text with its identity when the title is null or empty. Other types give an empty
        /// string.
        /// </summary>
        public static string CalibrationEntityToString(this CalibrationEntity entity) {
            switch (entity.Type) {
                case TypeCalibrationEntity.Device:
                    return Resources.CaseManagerGridDeviceTxt;
                case TypeCalibrationEntity.Container:
                    if (string.IsNullOrEmpty(entity.Title)) {
                        return string.Format(Resources.CaseManagerGridContainerTxt, entity.Identity);
                    }
                    return entity.Title;
                default:
                    return "";
            }
        }

        /// <summary>
        /// The type follows from the communication: when GetService returns no container service,
        /// the device itself is the calibration target.
        /// </summary>
        public static TypeCalibrationEntity ToTypeCalibrationEntity(this Device device) {
            var service = device.DeviceCommunication.GetService<ICalibrationContainerService>();
            if (service == null) {
                return TypeCalibrationEntity.Device;
            }
            return TypeCalibrationEntity.Container;
        }

        /// <summary>
        /// The device case gives one entity with the device name and normalised protocol. The
        /// container case gives one entity per container, with the id as a string, the protocol
        /// name as reported and the caption as title.
        /// </summary>
        public static CalibrationEntity[] ToCalibrationEntity(this Device device) {
            var entityType = device.ToTypeCalibrationEntity();
            switch (entityType) {
                case TypeCalibrationEntity.Device: {
                    return new CalibrationEntity[] {
                        new CalibrationEntity(TypeCalibrationEntity.Device , device.DeviceName, NormalizeProtocolName(device.DeviceCommunication.ProtocolName), string.Empty)
                    };
                }
                case TypeCalibrationEntity.Container: {
                        return device.DeviceCommunication.GetService<ICalibrationContainerService>()
                            .Containers.Select(
                                c =>
                                    new CalibrationEntity(TypeCalibrationEntity.Container,
                                        c.Value.Id.ContainerIdToString(), device.DeviceCommunication.ProtocolName, c.Value.Caption)).ToArray();
                    }
            }
            // Reached only when the type is neither Device nor Container, and gives an empty
            // array.
            return new CalibrationEntity[0];
        }

        /// <summary>
        /// The match is a case-insensitive substring test, so "MODBUS RTU" or "modbus-tcp" become
        /// "Modbus". Null, empty and other names come back unchanged.
        /// </summary>
        public static string NormalizeProtocolName(string protocol) {
            if (!string.IsNullOrEmpty(protocol) && protocol.ToUpperInvariant().Contains("Modbus".ToUpperInvariant())) {
                protocol = "Modbus";
            }
            return protocol;
        }

        /// <summary>
        /// The protocol is normalised first, so any Modbus variant reaches the "Modbus" case.
        /// Modbus and Jalmenex give untitled device entities, "Auto Detection Protocol" gives a
        /// titled container entity, and anything else returns null.
        /// </summary>
        public static CalibrationEntity CreateCalibrationEntity(string identity, string protocol, string title) {
            protocol = NormalizeProtocolName(protocol);
            switch (protocol) {
                case "Modbus":
                case "Jalmenex": {
                    return new CalibrationEntity(TypeCalibrationEntity.Device, identity, protocol, string.Empty);
                }
                case "Auto Detection Protocol": {
                    return new CalibrationEntity(TypeCalibrationEntity.Container, identity, protocol, title);
                }
            }
            return null;
        }
    }
}
