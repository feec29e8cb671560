/*
 * Property grid converters for the settings bundles: each offers the values a setting commonly
 * takes as a drop-down list, while still accepting any typed value.
 */
using System;
using System.ComponentModel;
using GenLib.Periphery.Scale;

namespace GenLib.Configuration
{
    /// <summary>
    /// A string converter with a fixed list of suggested values.
    /// </summary>
    public abstract class SuggestedValuesConverter : StringConverter
    {
        /// <summary>
        /// Each subclass supplies its suggestions here. Each read of this property builds a new
        /// array.
        /// </summary>
        protected abstract string[] Values { get; }

        /// <summary>
        /// Returning true makes the property grid offer the suggestions as a drop-down list.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        /// <summary>
        /// False keeps the list open-ended, so a typed value that is not among the suggestions is
        /// still accepted.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return false; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Wraps the current Values array in the collection that the drop-down lists.
            return new StandardValuesCollection(Values);
        }
    }

    public class ServerUrlConverter : SuggestedValuesConverter
    {
        protected override string[] Values
        {
            get { return new[] { "http://www2.server.example/scripts/cgiip.exe/WService=wsRMS/MDT/WEB/qmgr.p" }; }
        }
    }

    public class ImageUploadUrlConverter : SuggestedValuesConverter
    {
        protected override string[] Values
        {
            get { return new[] { "http://www2.server.example/scripts/cgiip.exe/WService=wsRMS/MDT/WEB/imgr.p" }; }
        }
    }

    public class PhoneProviderConverter : SuggestedValuesConverter
    {
        protected override string[] Values { get { return new[] { "Skype", "Other" }; } }
    }

    public class LoadCellDeviceNameConverter : SuggestedValuesConverter
    {
        /// <summary>
        /// Suggests every ScaleType member name, so a new member appears here without editing this
        /// list.
        /// </summary>
        protected override string[] Values { get { return Enum.GetNames(typeof(ScaleType)); } }
    }

    public class ArmLiftSensorTypeConverter : SuggestedValuesConverter
    {
        /// <summary>
        /// Suggests every ArmLiftSensorType member name, read from the enum the same way.
        /// </summary>
        protected override string[] Values { get { return Enum.GetNames(typeof(ArmLiftSensorType)); } }
    }

    /// <summary>
    /// Derives from EnumConverter instead, so its list and conversions come from the enum type
    /// passed to the base.
    /// </summary>
    public class DataProviderTypeConverter : EnumConverter
    {
        /// <summary>
        /// Fixes the enum to DataProviderType when the converter is created without an argument.
        /// </summary>
        public DataProviderTypeConverter() : base(typeof(DataProviderType)) { }

        public DataProviderTypeConverter(Type type) : base(type) { }
    }
}
