/*
 * Builds a plate geometry from the plate setup parameters held by a service, and copies those
 * values onto existing geometries. Each parameter names a PlateGeometry property, its type and its
 * value as text. CreateConfiguredPlateGeometry converts the text and sets the property by
 * reflection. UpdateGeometryFromConfig builds such a geometry and copies a fixed list of its
 * properties onto the one passed in.
 */
using System;
using System.Globalization;

using BioRad.PCR.Common.PlateSetups;
using CommonLib;

namespace BioRadIQ5.BioRadHelpers.PlateSetupHelpers
{
    public class PlateSetupHelper
    {
        public static PlateGeometry CreateConfiguredPlateGeometry()
        {
            PlateGeometry result = new PlateGeometry(false);

            try
            {
                object value = null;
                PlateSetupService pss = (PlateSetupService)BioRadServiceProvider.GetInstance().GetService(typeof(PlateSetupService));
                PlateSetupParameter[] setups = pss.PlateSetupParameters;

                Type type = typeof(PlateGeometry);

                foreach (PlateSetupParameter setup in setups)
                {
                    // GetProperty matches public properties by exact name, and a parameter with no
                    // such property is skipped.
                    var property = type.GetProperty(setup.Name);
                    if (property == null)
                        continue;

                    // Type.GetType resolves names such as System.Double, and those values go
                    // through Convert.ChangeType with the invariant culture. For example, Value
                    // 12.5 with that type gives 12.5 whatever the machine's decimal separator. For
                    // names it can't resolve, three plate enums are handled: PlateShape is parsed
                    // as an integer and cast, while WellSeals and VesselTypes are parsed by member
                    // name, ignoring case. A parameter of any other type is skipped.
                    var dataType = Type.GetType(setup.DataType);
                    if (dataType == null)
                    {
                        switch (setup.DataType)
                        {
                            case "PlateShape":
                                value = (PlateSetupConventions.PlateShapes)Int32.Parse(setup.Value);
                                break;
                            case "WellSeals":
                                value = Enum.Parse(typeof(PlateSetupConventions.WellSeals), setup.Value, true);
                                break;
                            case "VesselTypes":
                                value = Enum.Parse(typeof(PlateSetupConventions.VesselTypes), setup.Value, true);
                                break;
                            default:
                                continue;
                        }
                    }
                    else
                        value = Convert.ChangeType(setup.Value, dataType, CultureInfo.InvariantCulture);

                    property.SetValue(result, value, null);
                }
            }
            catch (Exception e)
            {
                // Any exception stops the loop. The geometry is then returned with the properties
                // set so far, and the rest as PlateGeometry(false) left them.
                new UnknownException(e);
            }

            return result;
        }

        /// <summary>
        /// Обновляет данные в Plate Geometry в соответствии с конфигурацией
        /// </summary>
        /// <param name="geometryToUpdate"></param>
        public static void UpdateGeometryFromConfig(PlateGeometry geometryToUpdate)
        {
            // A new configured geometry is built on every call, and only the properties listed
            // below are copied. The caller keeps the same object, along with any other property
            // values it already holds.
            PlateGeometry configInstance = CreateConfiguredPlateGeometry();

            geometryToUpdate.DataModeCellHeight = configInstance.DataModeCellHeight;
            geometryToUpdate.DataModeCellWidth = configInstance.DataModeCellWidth;
            geometryToUpdate.DefaultSampleVolume = configInstance.DefaultSampleVolume;
            geometryToUpdate.DefaultUnit = configInstance.DefaultUnit;
            geometryToUpdate.DefaultVesselType = configInstance.DefaultVesselType;
            geometryToUpdate.DefaultWellSeal = configInstance.DefaultWellSeal;
            geometryToUpdate.EditModeCellSize = configInstance.EditModeCellSize;
            geometryToUpdate.FluorButtonWidth = configInstance.FluorButtonWidth;
            geometryToUpdate.FluorColors = configInstance.FluorColors;
            geometryToUpdate.GeneRoles = configInstance.GeneRoles;
            geometryToUpdate.MaxExperiments = configInstance.MaxExperiments;
            geometryToUpdate.MaxFluorophors = configInstance.MaxFluorophors;
            geometryToUpdate.MaxFluorsForCalibration = configInstance.MaxFluorsForCalibration;
            geometryToUpdate.MaxSampleVolume = configInstance.MaxSampleVolume;
            geometryToUpdate.MinFluorophors = configInstance.MinFluorophors;
            geometryToUpdate.MinSampleVolume = configInstance.MinSampleVolume;
            geometryToUpdate.PathogenRoles = configInstance.PathogenRoles;
            geometryToUpdate.AllelicRoles = configInstance.AllelicRoles;
            geometryToUpdate.GMORoles = configInstance.GMORoles;
            geometryToUpdate.SummaryModeCellHeight = configInstance.SummaryModeCellHeight;
            geometryToUpdate.SummaryModeCellWidth = configInstance.SummaryModeCellWidth;
            geometryToUpdate.Units = configInstance.Units;
            geometryToUpdate.ViewModeCellSize = configInstance.ViewModeCellSize;
        }
    }
}
