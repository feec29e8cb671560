using System;
using System.Linq;

using log4net;

namespace GenLib.Periphery.Scale
{
    /// <summary>
    /// ScaleMobaCG1RS232Parser
    /// </summary>
    public class ScaleMobaCG1RS232Parser
    {
        /// <summary>
        /// EmptyingDataDeserialization
        /// user implementation
        /// </summary>

       /** @ingroup EmptyingDataDeserialization_Checksum
             */
        public class EmptyingDataDeserialization_Checksum
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_Checksum.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_Checksum is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_Checksum member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_Checksum_crc16ccittFlag
             - ::EmptyingDataDeserialization_Checksum_reserved1Flag
             - ::EmptyingDataDeserialization_Checksum_reserved2Flag
             - ::EmptyingDataDeserialization_Checksum_unsupportedFlag)
             */
            public ushort validMemberFlags;

            /** This member represents the CRC16-CCITT checksum of the data between offset 2 and length-10 bytes.
                @accu{common/EmptyingDataDeserialization_Checksum_crc16ccittFlag}
                */
            public ushort crc16ccitt;
            /** This member is reserved for future use. */
            public uint reserved1;
            /** This member is reserved for future use. */
            public uint reserved2;
        }

        /** @ingroup EmptyingDataDeserialization_AutoIncrement
             This class represents auto-increment information of a weight recording event.

             An automatically incremented identifier on a per weighing base.

             @accu{common/EmptyingDataDeserialization_AutoIncrement}
             */
        public class EmptyingDataDeserialization_AutoIncrement
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_AutoIncrement.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_AutoIncrement is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_AutoIncrement member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_AutoIncrement_bsiFlag
             - ::EmptyingDataDeserialization_AutoIncrement_uniqueBitFlag
             - ::EmptyingDataDeserialization_AutoIncrement_reserved1Flag
             - ::EmptyingDataDeserialization_AutoIncrement_reserved2Flag
             - ::EmptyingDataDeserialization_AutoIncrement_unsupportedFlag)
             */
            public ushort validMemberFlags;

            /** This member represents a counter, which counts all weight recording events incrementally (it is only incremented on a weight recording event).
                @accu{common/EmptyingDataDeserialization_AutoIncrement_bsiFlag}
                */
            public uint bsi;
            /** This member represents the unique auto-increment counter identifier of this weight recording.
                @accu{common/EmptyingDataDeserialization_AutoIncrement_uniqueBitFlag}
                */
            public uint unique;
            /** This member is reserved for future use. */
            public uint reserved1;
            /** This member is reserved for future use. */
            public uint reserved2;
        }

        /** @ingroup EmptyingDataDeserialization_DeviceNumber
             This class represents the device number information of a weight recording event.
             This member represents the stamped device number that depends on the terminals device number mode:
             - Customer number mode: Stamped please enter your customer number which was given vie the prompting screen for customer number or was configured for the terminal.
             - Truck number mode: Stamped truck number which was given via the prompting screen for truck number or was configured for the terminal.

             @accu{common/EmptyingDataDeserialization_DeviceNumber}
             */
        public class EmptyingDataDeserialization_DeviceNumber
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_DeviceNumber.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_DeviceNumber is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_DeviceNumber member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_DeviceNumber_customerNumberFlag
             - ::EmptyingDataDeserialization_DeviceNumber_truckNumberFlag
             - ::EmptyingDataDeserialization_DeviceNumber_reserved1Flag
             - ::EmptyingDataDeserialization_DeviceNumber_reserved2Flag
             - ::EmptyingDataDeserialization_DeviceNumber_unsupportedFlag)
             */
            public ushort validMemberFlags;

            /** This member represents the customer number given by addressing the truck.
                @accu{common/EmptyingDataDeserialization_DeviceNumber_customerNumberFlag}
                */
            public ushort customerNumber;
            /** This member represents the truck number given by addressing the truck.
                @accu{common/EmptyingDataDeserialization_DeviceNumber_truckNumberFlag}
                */
            public ushort truckNumber;
            /** This member is reserved for future use. */
            public uint reserved1;
            /** This member is reserved for future use. */
            public uint reserved2;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure
             This class represents time information of weight recording events.
             UTC timestamp, stamping hours, minutes, seconds of day as of UTC timestamp.

             @accu{common/EmptyingDataDeserialization_TimeStructure}
             */
        public class EmptyingDataDeserialization_TimeStructure
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_TimeStructure.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_TimeStructure is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_TimeStructure member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_TimeStructure_secondsFlag
             - ::EmptyingDataDeserialization_TimeStructure_minutesFlag
             - ::EmptyingDataDeserialization_TimeStructure_hoursFlag
             - ::EmptyingDataDeserialization_TimeStructure_daysFlag
             - ::EmptyingDataDeserialization_TimeStructure_monthsFlag
             - ::EmptyingDataDeserialization_TimeStructure_yearsFlag
             - ::EmptyingDataDeserialization_TimeStructure_millisecondsFlag
             - ::EmptyingDataDeserialization_TimeStructure_timeZoneFlag
             - ::EmptyingDataDeserialization_TimeStructure_reserved1Flag
             - ::EmptyingDataDeserialization_TimeStructure_reserved2Flag
             - ::EmptyingDataDeserialization_TimeStructure_unsupportedFlag)
             */
            public ushort validMemberFlags;

            /** This member represents the seconds of a timestamp.
                @accu{common/EmptyingDataDeserialization_TimeStructure_secondsFlag}
                */
            public byte seconds;
            /** This member represents the minutes of a timestamp.
                @accu{common/EmptyingDataDeserialization_TimeStructure_minutesFlag}
                */
            public byte minutes;
            /** This member represents the hours of a timestamp.
                @accu{common/EmptyingDataDeserialization_TimeStructure_hoursFlag}
                */
            public byte hours;
            /** This member represents the days of a timestamp.
                @accu{common/EmptyingDataDeserialization_TimeStructure_daysFlag}
                */
            public byte days;
            /** This member represents the months of a timestamp.
                @accu{common/EmptyingDataDeserialization_TimeStructure_monthsFlag}
                */
            public byte months;
            /** This member represents the years of a timestamp.
                @accu{common/EmptyingDataDeserialization_TimeStructure_yearsFlag}
                */
            public ushort years;
            /** This member represents the milliseconds of a timestamp.
                @accu{common/EmptyingDataDeserialization_TimeStructure_millisecondsFlag}
                */
            public ushort milliseconds;
            /** This member represents the time zone of a timestamp.
                @accu{common/EmptyingDataDeserialization_TimeStructure_timeZoneFlag}
                */
            public short timeZone;
            /** This member is reserved for future use. */
            public uint reserved1;
            /** This member is reserved for future use. */
            public uint reserved2;

        }

        /** @ingroup EmptyingDataDeserialization_TransponderInfo
             */
        public const int EmptyingDataDeserialization_TransponderInfo_identifierSize = 16;

        public class EmptyingDataDeserialization_TransponderInfo
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_TransponderInfo.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_TransponderInfo is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_TransponderInfo member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_TransponderInfo_identifierFlag
             - ::EmptyingDataDeserialization_TransponderInfo_checksumFlag
             - ::EmptyingDataDeserialization_TransponderInfo_typeFlag
             - ::EmptyingDataDeserialization_TransponderInfo_classificationFlag
             - ::EmptyingDataDeserialization_TransponderInfo_reserved1Flag
             - ::EmptyingDataDeserialization_TransponderInfo_reserved2Flag
             - ::EmptyingDataDeserialization_TransponderInfo_unsupportedFlag)
             */
            public ushort validMemberFlags;

            /** This member represents the UID of a transponder identifier.
                @accu{common/EmptyingDataDeserialization_TransponderInfo_identifierFlag}
                */
            public byte[] identifier = new byte[EmptyingDataDeserialization_TransponderInfo_identifierSize];
            /** This member represents the length of the \ref identifier member in bytes.
                @accu{common/EmptyingDataDeserialization_TransponderInfo_identifierFlag}
                */
            public byte identifierLen;
            /** This member represents the Checksum of a transponder information.
                @accu{common/EmptyingDataDeserialization_TransponderInfo_checksumFlag}
                */
            public ushort checksum;
            /** This member represents the transponders type.
                @accu{common/EmptyingDataDeserialization_TransponderInfo_typeFlag}
                */
            public byte type;
            /** This member represents the transponders classification of a transponder information.
                @accu{common/EmptyingDataDeserialization_TransponderInfo_classificationFlag}
                */
            public uint classification;
            /** This member is reserved for future use. */
            public uint reserved1;
            /** This member is reserved for future use. */
            public uint reserved2;
        }

        /** @ingroup EmptyingDataDeserialization_WeightValue
             This class represents a weight value.

             @accu{common/EmptyingDataDeserialization_WeightValue}
             */
        public class EmptyingDataDeserialization_WeightValue
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_WeightValue.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_WeightValue is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_WeightValue member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_WeightValue_valueFlag
             - ::EmptyingDataDeserialization_WeightValue_decimalsFlag
             - ::EmptyingDataDeserialization_WeightValue_unitFlag
             - ::EmptyingDataDeserialization_WeightValue_reserved1Flag
             - ::EmptyingDataDeserialization_WeightValue_reserved2Flag
             - ::EmptyingDataDeserialization_WeightValue_unsupportedFlag)
             */
            public ushort validMemberFlags;

            /** This member represents weight value .
                @accu{common/EmptyingDataDeserialization_WeightValue_valueFlag}
                */
            public int value;
            /** This member represents weight number of decimals.
                @accu{common/EmptyingDataDeserialization_WeightValue_decimalsFlag}
                */
            public byte decimals;
            /** This member represents weight unit.
                @accu{common/EmptyingDataDeserialization_WeightValue_unitFlag}
                */
            public byte unit;
            /** This member is reserved for future use. */
            public uint reserved1;
            /** This member is reserved for future use. */
            public uint reserved2;

        }

        public class EmptyingDataDeserialization_WeighingInfo
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_WeighingInfo.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_WeighingInfo is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_WeighingInfo member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_WeighingInfo_vehicleRegistrationPlateFlag
             - ::EmptyingDataDeserialization_WeighingInfo_subsidaryIdFlag
             - ::EmptyingDataDeserialization_WeighingInfo_bruttoFlag
             - ::EmptyingDataDeserialization_WeighingInfo_nettoFlag
             - ::EmptyingDataDeserialization_WeighingInfo_taraFlag
             - ::EmptyingDataDeserialization_WeighingInfo_statusFlag
             - ::EmptyingDataDeserialization_WeighingInfo_timeStructureFlag
             - ::EmptyingDataDeserialization_WeighingInfo_idFlag
             - ::EmptyingDataDeserialization_WeighingInfo_errorCodeFlag
             - ::EmptyingDataDeserialization_WeighingInfo_scaleNumberFlag
             - ::EmptyingDataDeserialization_WeighingInfo_reserved1Flag
             - ::EmptyingDataDeserialization_WeighingInfo_reserved2Flag
             - ::EmptyingDataDeserialization_WeighingInfo_unsupportedFlag)
             */
            public ushort validMemberFlags;

            /** This member represents the vehicle registration plate which was given via driver prompt or was configured for the terminal.
                @accu{common/EmptyingDataDeserialization_WeighingInfo_vehicleRegistrationPlateFlag}
                */
            public byte[] vehicleRegistrationPlate = new byte[EmptyingDataDeserialization_WeighingInfo_vehicleRegistrationPlateSize];
            /** This member represents the length of the \ref vehicleRegistrationPlate member in bytes.
                @accu{common/EmptyingDataDeserialization_WeighingInfo_vehicleRegistrationPlateFlag}
                */
            public byte vehicleRegistrationPlateLen;
            /** This member represents the terminals subsidary ID.
                @accu{common/EmptyingDataDeserialization_WeighingInfo_subsidaryIdFlag}
                */
            public ushort subsidaryId;
            /** This member represents the brutto value.
                @accu{common/EmptyingDataDeserialization_WeighingInfo_bruttoFlag}
                */
            public EmptyingDataDeserialization_WeightValue brutto = new EmptyingDataDeserialization_WeightValue();
            /** This member represents the netto value.
                @accu{common/EmptyingDataDeserialization_WeighingInfo_nettoFlag}
                */
            public EmptyingDataDeserialization_WeightValue netto = new EmptyingDataDeserialization_WeightValue();
            /** This member represents the tara value.
                @accu{common/EmptyingDataDeserialization_WeighingInfo_taraFlag}
                */
            public EmptyingDataDeserialization_WeightValue tara = new EmptyingDataDeserialization_WeightValue();
            /** This member represents the stable/unstable state of the weight value.
                @accu{common/EmptyingDataDeserialization_WeighingInfo_statusFlag}
                */
            public byte status;
            /** This member represents the utc timestamp given by the trucks GPS receiver.
                @accu{common/EmptyingDataDeserialization_WeighingInfo_timeStructureFlag}
                */
            public EmptyingDataDeserialization_TimeStructure timeStructure = new EmptyingDataDeserialization_TimeStructure();
            /** This member represents the unique weight ID.
                @accu{common/EmptyingDataDeserialization_WeighingInfo_idFlag}
                */
            public uint id;
            /** This member represents the weighing success infromation.
                @accu{common/EmptyingDataDeserialization_WeighingInfo_errorCodeFlag}
                */
            public uint errorCode;
            /** This member represents the scale unit connected to the terminal controller.
                @accu{common/EmptyingDataDeserialization_WeighingInfo_scaleNumberFlag}
                */
            public byte scaleNumber;
            /** This member is reserved for future use. */
            public uint reserved1;
            /** This member is reserved for future use. */
            public uint reserved2;

        }

        /** @ingroup EmptyingDataDeserialization_KeyValue
             This class represents key/value pair of additional information not decoded by the infrastructure.

             Special key/value pairs to the weight recording protocol:
             width subtype range explanation
             200..230 USER "User information"
             200 USER_0 Expand 16 Bit Ticket no to 32 Bit.
             16 Bit Ticket number is given within transponder info
             @{

             @accu{common/EmptyingDataDeserialization_KeyValue}
             */
        public class EmptyingDataDeserialization_KeyValue
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_KeyValue.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_KeyValue is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_KeyValue member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_KeyValue_key16BitFlag
             - ::EmptyingDataDeserialization_KeyValue_value16BitFlag
             - ::EmptyingDataDeserialization_KeyValue_unsupportedFlag)
             */
            public ushort validMemberFlags;

            /** This member represents a 16 bit user key.
                @accu{common/EmptyingDataDeserialization_KeyValue_key16BitFlag}
                */
            public ushort key16Bit;
            /** This member represents a 16 bit user value.
                @accu{common/EmptyingDataDeserialization_KeyValue_value16BitFlag}
                */
            public ushort value16Bit;

        }

        public class EmptyingDataDeserialization_AdditionalInfo
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_AdditionalInfo.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_AdditionalInfo is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_AdditionalInfo member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_AdditionalInfo_keyValueListFlag
             - ::EmptyingDataDeserialization_AdditionalInfo_reserved1Flag
             - ::EmptyingDataDeserialization_AdditionalInfo_reserved2Flag
             - ::EmptyingDataDeserialization_AdditionalInfo_unsupportedFlag)
             */
            public ushort validMemberFlags;

            /** This member represents a list of \ref EmptyingDataDeserialization_KeyValue by providing information of additional information not part of pfw weight recording . */
            public EmptyingDataDeserialization_KeyValue[] keyValueList = new EmptyingDataDeserialization_KeyValue[EmptyingDataDeserialization_AdditionalInfo_keyValueListSize];
            /** This member represents the length of the \ref keyValueList member in AdditionalInfo entries.
                @accu{common/EmptyingDataDeserialization_AdditionalInfo_keyValueListFlag}
                */
            public byte keyValueListLen;
            /** This member is reserved for future use. */
            public uint reserved1;
            /** This member is reserved for future use. */
            public uint reserved2;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint
             This class represents the way point information captured from the trucks GPS receiver.

             @accu{common/EmptyingDataDeserialization_WayPoint}
             */
        public class EmptyingDataDeserialization_WayPoint
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_WayPoint.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_WayPoint is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_WayPoint member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_WayPoint_timeStructureFlag
             - ::EmptyingDataDeserialization_WayPoint_latitudeFlag
             - ::EmptyingDataDeserialization_WayPoint_longitudeFlag
             - ::EmptyingDataDeserialization_WayPoint_headingFlag
             - ::EmptyingDataDeserialization_WayPoint_speedFlag
             - ::EmptyingDataDeserialization_WayPoint_qualityFlag
             - ::EmptyingDataDeserialization_WayPoint_satCountFlag
             - ::EmptyingDataDeserialization_WayPoint_heightFlag
             - ::EmptyingDataDeserialization_WayPoint_reserved1Flag
             - ::EmptyingDataDeserialization_WayPoint_reserved2Flag
             - ::EmptyingDataDeserialization_WayPoint_unsupportedFlag)
             */
            public ushort validMemberFlags;

            /** This member represents the timestamp of a way point. */
            public EmptyingDataDeserialization_TimeStructure timeStructure = new EmptyingDataDeserialization_TimeStructure();
            /** This member represents the latitude of a way point.
                @accu{common/EmptyingDataDeserialization_WayPoint_latitudeFlag}
                */
            public float latitude;
            /** This member represents the longitude of a way point.
                @accu{common/EmptyingDataDeserialization_WayPoint_longitudeFlag}
                */
            public float longitude;
            /** This member represents the heading of a way point i.e. 0.0 is north, 90.0 is east, 180.0 is south, 270.0 is west.
                @accu{common/EmptyingDataDeserialization_WayPoint_headingFlag}
                */
            public float heading;
            /** This member represents the speed of a way point.
                @accu{common/EmptyingDataDeserialization_WayPoint_speedFlag}
                */
            public float speed;
            /** This member represents the quality of a way point.
                @accu{common/EmptyingDataDeserialization_WayPoint_qualityFlag}
                */
            public byte quality;
            /** This member represents the sat count of a way point.
                @accu{common/EmptyingDataDeserialization_WayPoint_satCountFlag}
                */
            public byte satCount;
            /** This member represents the height of a way point.
                @accu{common/EmptyingDataDeserialization_WayPoint_heightFlag}
                */
            public float height;
            /** This member is reserved for future use. */
            public uint reserved1;
            /** This member is reserved for future use. */
            public uint reserved2;
        }

        /** @ingroup EmptyingDataDeserialization_SpecialInfo
             */
        public class EmptyingDataDeserialization_SpecialInfo
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_SpecialInfo.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_SpecialInfo is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_SpecialInfo member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_SpecialInfo_ticksSinceStartFlag
             - ::EmptyingDataDeserialization_SpecialInfo_compartmentFlag
             - ::EmptyingDataDeserialization_SpecialInfo_directionFlag
             - ::EmptyingDataDeserialization_SpecialInfo_reserved1Flag
             - ::EmptyingDataDeserialization_SpecialInfo_reserved2Flag
             - ::EmptyingDataDeserialization_SpecialInfo_unsupportedFlag)
             */
            public ushort validMemberFlags;
            /** This member represents the ticks since start.
                @accu{common/EmptyingDataDeserialization_SpecialInfo_ticksSinceStartFlag}
                */
            public uint ticksSinceStart;
            /** This member represents the compartment number at the time of the weight recording. 
                *  - 0: compartment not available
                *  - 1 .. 255: compartment number
                @accu{common/EmptyingDataDeserialization_SpecialInfo_compartmentFlag}
                */
            public byte compartment;
            /** This member represents the direction at the time of the weight recording. 
                *  - 0: forward
                *  - 1: backward
                @accu{common/EmptyingDataDeserialization_SpecialInfo_directionFlag}
                */
            public byte direction;
            /** This member is reserved for future use. */
            public uint reserved1;
            /** This member is reserved for future use. */
            public uint reserved2;
        }

        public class EmptyingDataDeserialization_UserInput
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_UserInput.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_UserInput is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_UserInput member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_UserInput_string1Flag
             - ::EmptyingDataDeserialization_UserInput_string2Flag
             - ::EmptyingDataDeserialization_UserInput_string3Flag
             - ::EmptyingDataDeserialization_UserInput_menuIdFlag
             - ::EmptyingDataDeserialization_UserInput_reserved1Flag
             - ::EmptyingDataDeserialization_UserInput_reserved2Flag
             - ::EmptyingDataDeserialization_UserInput_unsupportedFlag)
             */
            public ushort validMemberFlags;
            /** This member represents user input 1.
                @accu{common/EmptyingDataDeserialization_UserInput_string1Flag}
                */
            public char[] string1 = new char[EmptyingDataDeserialization_UserInput_identifierSize];
            /** This member represents the length of the \ref string1 member in bytes.
                @accu{common/EmptyingDataDeserialization_UserInput_string1Flag}
                */
            public byte string1Len;
            /** This member represents user input 2.
                @accu{common/EmptyingDataDeserialization_UserInput_string2Flag}
                */
            public char[] string2 = new char[EmptyingDataDeserialization_UserInput_identifierSize];
            /** This member represents the length of the \ref string2 member in bytes.
                @accu{common/EmptyingDataDeserialization_UserInput_string2Flag}
                */
            public byte string2Len;
            /** This member represents user input 3.
                @accu{common/EmptyingDataDeserialization_UserInput_string3Flag}
                */
            public char[] string3 = new char[EmptyingDataDeserialization_UserInput_identifierSize];
            /** This member represents the length of the \ref string3 member in bytes.
                @accu{common/EmptyingDataDeserialization_UserInput_string3Flag}
                */
            public byte string3Len;
            /** This member represents the menuId.
                @accu{common/EmptyingDataDeserialization_UserInput_menuIdFlag}
                */
            public byte menuId;
            /** This member is reserved for future use. */
            public uint reserved1;
            /** This member is reserved for future use. */
            public uint reserved2;
        }

        /** @ingroup EmptyingDataDeserialization_EventData
         
         
         .    Emptying Data
         
         .    TotalByteStream length : 383 byte
         .    JSON/Hex  length : 477 char
         
         .Port response of completed back weighting.
         Message: START_OF_MESSAGE, length, VERSION, DATA, CRC16-CCITT, INFO, END_OF_MESSAGE
         
         .Only transferred once and event driven at the end of each weighing process.
         
         .Example.
         { Hex Order from Top right to Bottom Left }
         7e : 10080601FC00FFFF0000000000000000000100000000000000000100000000000000000000000000002002020000000000720000002F10130CFDDF07008E59F14E0000000000000000000000000000000000000000000024
         0000 : 10080601FC00FFFF0000000000000000000100000000000000000100000000000000000000000000002002020000000000720000002F10130CFDDF07008E59F14E0000000000000000000000000000000000000000000024
         1e7e : END.
         
         {   Hex Display
         0000 : 10080601FC00FFFF0000000000000000000100000000000000000100000000000000000000000000002002020000000000720000002F10130CFDDF07008E59F14E0000000000000000000000000000000000000000000024
         1e7e : END.
         }
         
         {   Checksum
         226068 : 10080601FC
         1390 : 00FFFF000000000000000000010000000000000000010000000000000000000000000000
         6696317 : 2002020000000000720000002F10130CFDDF07008E59F14E0000000000000000000000000000000000000000000024
         }
         
         {   JSON - Response Along the weighing process
         { "countNrAutoIncrement": { "countNrAutoIncrement": 0, "countSubsets": 0 }, "deviceNumber": { "customerNumberDevice": 0, "truckNumber": 0 }, "timeStructure": { "seconds": 0, "minutes": 0, "hours": 0, "day": 0, "month": 0, "year": 0, "milliseconds": 0, "timeZone": 0 }, "transponderInfo": { "transponderUIDLength": 0, "checksum": 0, "transponderType": 0, "transponderClassification": 0 }, "weighingInfo": { "licensePlateLength": 0, "subsidaryId": 0, "brutto": { "value": 0, "decimals": 0, "unit": 0 }, "netto": { "value": 0, "decimals": 0, "unit": 0 }, "tara": { "value": 0, "decimals": 0, "unit": 0 }, "status": 0, "timeStructure": { "seconds": 0, "minutes": 0, "hours": 0, "day": 0, "month": 0, "year": 0, "milliseconds": 0, "timeZone": 0 }, "id": 0, "errorCode": 0, "numberOfScale": 0 }, "additionalInfo": { "keyValueListLength": 0 }, "wayPoint": { "timeStructure": { "seconds": 0, "minutes": 0, "hours": 0, "day": 0, "month": 0, "year": 0, "milliseconds": 0, "timeZone": 0 }, "latitude": 0, "longitude": 0, "heading": 0, "speed": 0, "quality": 0, "satCount": 0, "height": 0 }, "specialInfo": { "ticksSinceStart": 0, "compartment": 0, "direction": 0 }, "userInput": { "string1": " ", "string2": " ", "string3": " ", "menuId": 0 }, "checksum": { "crc16ccitt": 0 } }
         
         { "countNrAutoIncrement": { "countNrAutoIncrement": 0, "countSubsets": 0 }, "deviceNumber": { "customerNumberDevice": 2, "truckNumber": 7 }, "timeStructure": { "seconds": 43, "minutes": 47, "hours": 13, "day": 13, "month": 6, "year": 2020, "milliseconds": 492, "timeZone": 60 }, "transponderInfo": { "transponderUIDLength": 12, "checksum": 969, "transponderType": 2, "transponderClassification": 21 }, "weighingInfo": { "licensePlateLength": 24, "subsidaryId": 0, "brutto": { "value": -620, "decimals": 0, "unit": 0 }, "netto": { "value": 0, "decimals": 0, "unit": 0 }, "tara": { "value": -620, "decimals": 0, "unit": 0 }, "status": 0, "timeStructure": { "seconds": 0, "minutes": 0, "hours": 0, "day": 0, "month": 0, "year": 0, "milliseconds": 0, "timeZone": 0 }, "id": 492, "errorCode": 0, "numberOfScale": 0 }, "additionalInfo": { "keyValueListLength": 0 }, "wayPoint": { "timeStructure": { "seconds": 0, "minutes": 0, "hours": 0, "day": 0, "month": 0, "year": 0, "milliseconds": 0, "timeZone": 0 }, "latitude": 0, "longitude": 0, "heading": 0, "speed": 0, "quality": 0, "satCount": 0, "height": 0 }, "specialInfo": { "ticksSinceStart": 0, "compartment": 0, "direction": 0 }, "userInput": { "string1": " ", "string2": " ", "string3": " ", "menuId": 0 }, "checksum": { "crc16ccitt": 0 } }
         }
         */

        public class EmptyingDataDeserialization_EventData
        {
            /** This is a bitmask which defines the valid members of EmptyingDataDeserialization_EventData.
             @details If a bit in \ref validMemberFlags is set to 1 then
             the corresponding member of EmptyingDataDeserialization_EventData is valid otherwise it is undefined.
             Which EmptyingDataDeserialization_EventData member represents which bit is defined with the MFLAG define of the member.
             The following defines are available:
             - ::EmptyingDataDeserialization_EventData_checksumFlag
             - ::EmptyingDataDeserialization_EventData_autoIncrementFlag
             - ::EmptyingDataDeserialization_EventData_deviceNumberFlag
             - ::EmptyingDataDeserialization_EventData_timeStructureFlag
             - ::EmptyingDataDeserialization_EventData_transponderInfoFlag
             - ::EmptyingDataDeserialization_EventData_weighingInfoFlag
             - ::EmptyingDataDeserialization_EventData_additionalInfoFlag
             - ::EmptyingDataDeserialization_EventData_wayPointFlag
             - ::EmptyingDataDeserialization_EventData_specialInfoFlag
             - ::EmptyingDataDeserialization_EventData_userInputFlag
             - ::EmptyingDataDeserialization_EventData_unsupportedFlag)
             */
            public ushort validMemberFlags;

            /// <summary>
            /// Each section object is allocated once here and reused across loads; the clear
            /// methods reset them in place.
            /// </summary>
            public EmptyingDataDeserialization_Checksum checksum = new EmptyingDataDeserialization_Checksum();
            public EmptyingDataDeserialization_AutoIncrement autoIncrement = new EmptyingDataDeserialization_AutoIncrement();
            public EmptyingDataDeserialization_DeviceNumber deviceNumber = new EmptyingDataDeserialization_DeviceNumber();
            public EmptyingDataDeserialization_TimeStructure timeStructure = new EmptyingDataDeserialization_TimeStructure();
            public EmptyingDataDeserialization_TransponderInfo transponderInfo = new EmptyingDataDeserialization_TransponderInfo();
            public EmptyingDataDeserialization_WeighingInfo weighingInfo = new EmptyingDataDeserialization_WeighingInfo();
            public EmptyingDataDeserialization_AdditionalInfo additionalInfo = new EmptyingDataDeserialization_AdditionalInfo();
            public EmptyingDataDeserialization_WayPoint wayPoint = new EmptyingDataDeserialization_WayPoint();
            public EmptyingDataDeserialization_SpecialInfo specialInfo = new EmptyingDataDeserialization_SpecialInfo();
            public EmptyingDataDeserialization_UserInput userInput = new EmptyingDataDeserialization_UserInput();
        }

        /** @ingroup EmptyingDataDeserialization
          This class defines the data type for EmptyingDataDeserialization objects.
          @accu{common/EmptyingDataDeserialization}
          */
        public class EmptyingDataDeserialization
        {
            /** This member represents the EMPTYINGDATADESERIALIZATIONVERSION which is supported by the EmptyingDataDeserialization module.
                @accu{common/EmptyingDataDeserialization}
                */
            public byte version;
            /** This member represents additional info not part of YLOG as per TS103711 Vol.1.
                *Specific Rt0 response of complete back side weignings, because display of 6-9
                * REQ 3.1.3.5 of TS103711 Lib YLOG Vol.1
                *   * INFO is an informative field regarding the message-transfer method and provides a more detailed definition than the
                *     END_OF_MESSAGE      will do.
                * 
               */

            public byte info;

            /* Specific Rt0 response at completed back weigning as
            * YLOG standardized definition TS103711 Vol.1.
            * 
            */

            public EmptyingDataDeserialization_EventData eventData = new EmptyingDataDeserialization_EventData();

            /** This member represents the EMPTYINGDATADESERIALIZATIONSTATE.
                @accu{common/EmptyingDataDeserialization}
                */
            public EmptyingDataDeserializationState state;
            /** This member represents the 512Byte application message and points to a location in RAM where to EmptyingDataDeserialization loads the 512Byte input data. */
            public byte[] p512Byte;
        }


        /** @ingroup EmptyingDataDeserialization
          Possible states a EmptyingDataDeserialization object can be in.
          @accu{common/EmptyingDataDeserializationState}
          */
        public enum EmptyingDataDeserializationState
        {
            /** @accu{common/EmptyingDataDeserializationState_undefined} */
            EMPTYINGDATADESERIALIZATIONSTATE_UNDEFINED = 0,
            /** @accu{common/EmptyingDataDeserializationState_opened} */
            EMPTYINGDATADESERIALIZATIONSTATE_OPENED = 1,
            /** @accu{common/EmptyingDataDeserializationState_loaded} */
            EMPTYINGDATADESERIALIZATIONSTATE_LOADED = 2,
            /** @accu{common/EmptyingDataDeserializationState_closed} */
            EMPTYINGDATADESERIALIZATIONSTATE_CLOSED = 3,
        }




        /** @ingroup EmptyingDataDeserialization_EventData
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_EventData, indicates that the member \ref checksum
             of EmptyingDataDeserialization_EventData is valid.
             @see EmptyingDataDeserialization_EventData */
        public static readonly ushort EmptyingDataDeserialization_EventData_checksumFlag = 0x0001;
        /** @ingroup EmptyingDataDeserialization_EventData
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_EventData, indicates that the member \ref autoIncrement
             of EmptyingDataDeserialization_EventData is valid.
             @see EmptyingDataDeserialization_EventData */
        public static readonly ushort EmptyingDataDeserialization_EventData_autoIncrementFlag = 0x0002;
        /** @ingroup EmptyingDataDeserialization_EventData
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_EventData, indicates that the member \ref deviceNumber
             of EmptyingDataDeserialization_EventData is valid.
             @see EmptyingDataDeserialization_EventData */
        public static readonly ushort EmptyingDataDeserialization_EventData_deviceNumberFlag = 0x0004;
        /** @ingroup EmptyingDataDeserialization_EventData
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_EventData, indicates that the member \ref timeStructure
             of EmptyingDataDeserialization_EventData is valid.
             @see EmptyingDataDeserialization_EventData */
        public static readonly ushort EmptyingDataDeserialization_EventData_timeStructureFlag = 0x0008;
        /** @ingroup EmptyingDataDeserialization_EventData
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_EventData, indicates that the member \ref transponderInfo
             of EmptyingDataDeserialization_EventData is valid.
             @see EmptyingDataDeserialization_EventData */
        public static readonly ushort EmptyingDataDeserialization_EventData_transponderInfoFlag = 0x0010;
        /** @ingroup EmptyingDataDeserialization_EventData
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_EventData, indicates that the member \ref weighingInfo
             of EmptyingDataDeserialization_EventData is valid.
             @see EmptyingDataDeserialization_EventData */
        public static readonly ushort EmptyingDataDeserialization_EventData_weighingInfoFlag = 0x0020;
        /** @ingroup EmptyingDataDeserialization_EventData
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_EventData, indicates that the member \ref additionalInfo
             of EmptyingDataDeserialization_EventData is valid.
             @see EmptyingDataDeserialization_EventData */
        public static readonly ushort EmptyingDataDeserialization_EventData_additionalInfoFlag = 0x0040;
        /** @ingroup EmptyingDataDeserialization_EventData
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_EventData, indicates that the member \ref wayPoint
             of EmptyingDataDeserialization_EventData is valid.
             @see EmptyingDataDeserialization_EventData */
        public static readonly ushort EmptyingDataDeserialization_EventData_wayPointFlag = 0x0080;
        /** @ingroup EmptyingDataDeserialization_EventData
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_EventData, indicates that the member \ref specialInfo
             of EmptyingDataDeserialization_EventData is valid.
             @see EmptyingDataDeserialization_EventData */
        public static readonly ushort EmptyingDataDeserialization_EventData_specialInfoFlag = 0x0100;
        /** @ingroup EmptyingDataDeserialization_EventData
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_EventData, indicates that the member \ref userInput
             of EmptyingDataDeserialization_EventData is valid.
             @see EmptyingDataDeserialization_EventData */
        public static readonly ushort EmptyingDataDeserialization_EventData_userInputFlag = 0x0200;
        /** @ingroup EmptyingDataDeserialization_EventData
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_EventData, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_EventData is valid.
             @see EmptyingDataDeserialization_EventData */
        public static readonly ushort EmptyingDataDeserialization_EventData_unsupportedFlag = (ushort)0x0400U;


        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly uint EMPTYINGDATADESERIALIZATION_CODE_SUCCESS = 0x00000000u;
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly uint EMPTYINGDATADESERIALIZATION_CODE_FAILURE = 0xFFFFFFFFu;
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_OFFSET = 5500;
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1 = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 1);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2 = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 2);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT3 = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 3);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT4 = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 4);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT5 = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 5);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT6 = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 6);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT7 = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 7);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT8 = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 8);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT9 = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 9);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_MEMORYHEAPTOSMALL = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 10);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGSTARTPATTERN = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 11);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGVERSIONNUMBER = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 12);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGLENGTH = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 13);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGENDPATTERN = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 14);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGCHECKSUM = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 15);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSEVENTDATA = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 16);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSCHECKSUM = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 17);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSAUTOINCREMENT = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 18);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSDEVICENUMBER = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 19);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSTIMESTRUCTURE = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 20);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSTRANSPONDERINFO = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 21);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSWEIGHTVALUE = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 22);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSWEIGHINGINFO = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 23);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSKEYVALUE = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 24);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSADDITIONALINFO = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 25);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSWAYPOINT = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 26);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSSPECIALINFO = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 27);
        /** @ingroup EmptyingDataDeserialization
                 */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_DATANOTLOADED = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 28);
        /** @ingroup EmptyingDataDeserialization
             */
        public static readonly ushort EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSUSERINPUT = (ushort)((EMPTYINGDATADESERIALIZATION_ERROR_OFFSET) + 29);

        /** @ingroup EmptyingDataDeserialization_Checksum
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_Checksum, indicates that the member \ref crc16ccitt
             of EmptyingDataDeserialization_Checksum is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_Checksum_crc16ccittFlag = 0x01;
        /** @ingroup EmptyingDataDeserialization_Checksum
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_Checksum, indicates that the member \ref reserved1
             of EmptyingDataDeserialization_Checksum is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_Checksum_reserved1Flag = 0x02;
        /** @ingroup EmptyingDataDeserialization_Checksum
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_Checksum, indicates that the member \ref reserved2
             of EmptyingDataDeserialization_Checksum is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_Checksum_reserved2Flag = 0x04;
        /** @ingroup EmptyingDataDeserialization_Checksum
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_Checksum, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_Checksum is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_Checksum_unsupportedFlag = (ushort)0x08U;


        /** @ingroup EmptyingDataDeserialization_AutoIncrement
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_AutoIncrement, indicates that the member \ref bsi
             of EmptyingDataDeserialization_AutoIncrement is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_AutoIncrement_bsiFlag = 0x01;
        /** @ingroup EmptyingDataDeserialization_AutoIncrement
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_AutoIncrement, indicates that the member \ref unique
             of EmptyingDataDeserialization_AutoIncrement is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_AutoIncrement_uniqueBitFlag = 0x02;
        /** @ingroup EmptyingDataDeserialization_AutoIncrement
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_AutoIncrement, indicates that the member \ref reserved1
             of EmptyingDataDeserialization_AutoIncrement is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_AutoIncrement_reserved1Flag = 0x04;
        /** @ingroup EmptyingDataDeserialization_AutoIncrement
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_AutoIncrement, indicates that the member \ref reserved2
             of EmptyingDataDeserialization_AutoIncrement is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_AutoIncrement_reserved2Flag = 0x08;
        /** @ingroup EmptyingDataDeserialization_AutoIncrement
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_AutoIncrement, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_AutoIncrement is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_AutoIncrement_unsupportedFlag = (ushort)0x10U;


        /** @ingroup EmptyingDataDeserialization_DeviceNumber
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_DeviceNumber, indicates that the member \ref customerNumber
             of EmptyingDataDeserialization_DeviceNumber is valid.
             @see EmptyingDataDeserialization_DeviceNumber */
        public static readonly ushort EmptyingDataDeserialization_DeviceNumber_customerNumberFlag = 0x01;
        /** @ingroup EmptyingDataDeserialization_DeviceNumber
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_DeviceNumber, indicates that the member \ref truckNumber
             of EmptyingDataDeserialization_DeviceNumber is valid.
             @see EmptyingDataDeserialization_DeviceNumber */
        public static readonly ushort EmptyingDataDeserialization_DeviceNumber_truckNumberFlag = 0x02;
        /** @ingroup EmptyingDataDeserialization_DeviceNumber
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_DeviceNumber, indicates that the member \ref reserved1
             of EmptyingDataDeserialization_DeviceNumber is valid.
             @see EmptyingDataDeserialization_DeviceNumber */
        public static readonly ushort EmptyingDataDeserialization_DeviceNumber_reserved1Flag = 0x04;
        /** @ingroup EmptyingDataDeserialization_DeviceNumber
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_DeviceNumber, indicates that the member \ref reserved2
             of EmptyingDataDeserialization_DeviceNumber is valid.
             @see EmptyingDataDeserialization_DeviceNumber */
        public static readonly ushort EmptyingDataDeserialization_DeviceNumber_reserved2Flag = 0x08;
        /** @ingroup EmptyingDataDeserialization_DeviceNumber
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_DeviceNumber, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_DeviceNumber is valid.
             @see EmptyingDataDeserialization_DeviceNumber */
        public static readonly ushort EmptyingDataDeserialization_DeviceNumber_unsupportedFlag = (ushort)0x010U;


        /** @ingroup EmptyingDataDeserialization_TimeStructure
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TimeStructure, indicates that the member \ref seconds
             of EmptyingDataDeserialization_TimeStructure is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TimeStructure_secondsFlag = 0x01;
        /** @ingroup EmptyingDataDeserialization_TimeStructure
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TimeStructure, indicates that the member \ref minutes
             of EmptyingDataDeserialization_TimeStructure is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TimeStructure_minutesFlag = 0x02;
        /** @ingroup EmptyingDataDeserialization_TimeStructure
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TimeStructure, indicates that the member \ref hours
             of EmptyingDataDeserialization_TimeStructure is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TimeStructure_hoursFlag = 0x04;
        /** @ingroup EmptyingDataDeserialization_TimeStructure
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TimeStructure, indicates that the member \ref days
             of EmptyingDataDeserialization_TimeStructure is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TimeStructure_daysFlag = 0x08;
        /** @ingroup EmptyingDataDeserialization_TimeStructure
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TimeStructure, indicates that the member \ref months
             of EmptyingDataDeserialization_TimeStructure is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TimeStructure_monthsFlag = 0x10;
        /** @ingroup EmptyingDataDeserialization_TimeStructure
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TimeStructure, indicates that the member \ref years
             of EmptyingDataDeserialization_TimeStructure is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TimeStructure_yearsFlag = 0x20;
        /** @ingroup EmptyingDataDeserialization_TimeStructure
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TimeStructure, indicates that the member \ref milliseconds
             of EmptyingDataDeserialization_TimeStructure is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TimeStructure_millisecondsFlag = 0x40;
        /** @ingroup EmptyingDataDeserialization_TimeStructure
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TimeStructure, indicates that the member \ref timeZone
             of EmptyingDataDeserialization_TimeStructure is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TimeStructure_timeZoneFlag = 0x80;
        /** @ingroup EmptyingDataDeserialization_TimeStructure
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TimeStructure, indicates that the member \ref reserved1
             of EmptyingDataDeserialization_TimeStructure is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TimeStructure_reserved1Flag = 0x100;
        /** @ingroup EmptyingDataDeserialization_TimeStructure
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TimeStructure, indicates that the member \ref reserved2
             of EmptyingDataDeserialization_TimeStructure is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TimeStructure_reserved2Flag = 0x200;
        /** @ingroup EmptyingDataDeserialization_TimeStructure
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TimeStructure, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_TimeStructure is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TimeStructure_unsupportedFlag = (ushort)0x400U;


        /** @ingroup EmptyingDataDeserialization_TransponderInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TransponderInfo, indicates that the member \ref identifier
             of EmptyingDataDeserialization_TransponderInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TransponderInfo_identifierFlag = 0x03;
        /** @ingroup EmptyingDataDeserialization_TransponderInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TransponderInfo, indicates that the member \ref checksum
             of EmptyingDataDeserialization_TransponderInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TransponderInfo_checksumFlag = 0x04;
        /** @ingroup EmptyingDataDeserialization_TransponderInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TransponderInfo, indicates that the member \ref type
             of EmptyingDataDeserialization_TransponderInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TransponderInfo_typeFlag = 0x08;
        /** @ingroup EmptyingDataDeserialization_TransponderInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TransponderInfo, indicates that the member \ref classification
             of EmptyingDataDeserialization_TransponderInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TransponderInfo_classificationFlag = 0x10;
        /** @ingroup EmptyingDataDeserialization_TransponderInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TransponderInfo, indicates that the member \ref reserved1
             of EmptyingDataDeserialization_TransponderInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TransponderInfo_reserved1Flag = 0x20;
        /** @ingroup EmptyingDataDeserialization_TransponderInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TransponderInfo, indicates that the member \ref reserved2
             of EmptyingDataDeserialization_TransponderInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TransponderInfo_reserved2Flag = 0x40;
        /** @ingroup EmptyingDataDeserialization_TransponderInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_TransponderInfo, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_TransponderInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_TransponderInfo_unsupportedFlag = (ushort)0x080U;


        /** @ingroup EmptyingDataDeserialization_WeightValue
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeightValue, indicates that the member \ref value
             of EmptyingDataDeserialization_WeightValue is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeightValue_valueFlag = 0x01;
        /** @ingroup EmptyingDataDeserialization_WeightValue
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeightValue, indicates that the member \ref decimals
             of EmptyingDataDeserialization_WeightValue is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeightValue_decimalsFlag = 0x02;
        /** @ingroup EmptyingDataDeserialization_WeightValue
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeightValue, indicates that the member \ref unit
             of EmptyingDataDeserialization_WeightValue is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeightValue_unitFlag = 0x04;
        /** @ingroup EmptyingDataDeserialization_WeightValue
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeightValue, indicates that the member \ref reserved1
             of EmptyingDataDeserialization_WeightValue is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeightValue_reserved1Flag = 0x08;
        /** @ingroup EmptyingDataDeserialization_WeightValue
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeightValue, indicates that the member \ref reserved2
             of EmptyingDataDeserialization_WeightValue is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeightValue_reserved2Flag = 0x10;
        /** @ingroup EmptyingDataDeserialization_WeightValue
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeightValue, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_WeightValue is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeightValue_unsupportedFlag = (ushort)0x020U;


        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_vehicleRegistrationPlateSize = 16;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref vehicleRegistrationPlate
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_vehicleRegistrationPlateFlag = 0x03;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref subsidaryIdFlag
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_subsidaryIdFlag = 0x04;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref brutto
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_bruttoFlag = 0x08;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref netto
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_nettoFlag = 0x10;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref tara
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_taraFlag = 0x20;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref status
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_statusFlag = 0x40;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref timeStructure
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_timeStructureFlag = 0x80;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref id
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_idFlag = 0x100;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref errorCode
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_errorCodeFlag = 0x200;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref scaleNumber
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_scaleNumberFlag = 0x400;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref reserved1
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_reserved1Flag = 0x800;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref reserved2
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_reserved2Flag = 0x1000;
        /** @ingroup EmptyingDataDeserialization_WeighingInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WeighingInfo, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_WeighingInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WeighingInfo_unsupportedFlag = (ushort)0x2000;


        /** @ingroup EmptyingDataDeserialization_KeyValue
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_KeyValue, indicates that the member \ref key16Bit
             of EmptyingDataDeserialization_KeyValue is valid.
             @see EmptyingDataDeserialization_KeyValue */
        public static readonly ushort EmptyingDataDeserialization_KeyValue_key16BitFlag = 0x01;
        /** @ingroup EmptyingDataDeserialization_KeyValue
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_KeyValue, indicates that the member \ref value16Bit
             of EmptyingDataDeserialization_KeyValue is valid.
             @see EmptyingDataDeserialization_KeyValue */
        public static readonly ushort EmptyingDataDeserialization_KeyValue_value16BitFlag = 0x02;
        /** @ingroup EmptyingDataDeserialization_KeyValue
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_KeyValue, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_KeyValue is valid.
             @see EmptyingDataDeserialization_KeyValue */
        public static readonly ushort EmptyingDataDeserialization_KeyValue_unsupportedFlag = (ushort)0x04;


        /** @ingroup EmptyingDataDeserialization_AdditionalInfo
             */
        public static readonly ushort EmptyingDataDeserialization_AdditionalInfo_keyValueListSize = 16;
        /** @ingroup EmptyingDataDeserialization_AdditionalInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_AdditionalInfo, indicates that the member \ref character
             of EmptyingDataDeserialization_AdditionalInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_AdditionalInfo_keyValueListFlag = 0x03;
        /** @ingroup EmptyingDataDeserialization_AdditionalInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_AdditionalInfo, indicates that the member \ref reserved1
             of EmptyingDataDeserialization_AdditionalInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_AdditionalInfo_reserved1Flag = 0x04;
        /** @ingroup EmptyingDataDeserialization_AdditionalInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_AdditionalInfo, indicates that the member \ref reserved2
             of EmptyingDataDeserialization_AdditionalInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_AdditionalInfo_reserved2Flag = 0x08;
        /** @ingroup EmptyingDataDeserialization_AdditionalInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_AdditionalInfo, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_AdditionalInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_AdditionalInfo_unsupportedFlag = (ushort)0x010;


        /** @ingroup EmptyingDataDeserialization_WayPoint
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WayPoint, indicates that the member \ref timeStructure
             of EmptyingDataDeserialization_WayPoint is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WayPoint_timeStructureFlag = 0x01;
        /** @ingroup EmptyingDataDeserialization_WayPoint
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WayPoint, indicates that the member \ref latitude
             of EmptyingDataDeserialization_WayPoint is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WayPoint_latitudeFlag = 0x02;
        /** @ingroup EmptyingDataDeserialization_WayPoint
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WayPoint, indicates that the member \ref longitude
             of EmptyingDataDeserialization_WayPoint is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WayPoint_longitudeFlag = 0x04;
        /** @ingroup EmptyingDataDeserialization_WayPoint
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WayPoint, indicates that the member \ref heading
             of EmptyingDataDeserialization_WayPoint is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WayPoint_headingFlag = 0x08;
        /** @ingroup EmptyingDataDeserialization_WayPoint
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WayPoint, indicates that the member \ref speed
             of EmptyingDataDeserialization_WayPoint is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WayPoint_speedFlag = 0x10;
        /** @ingroup EmptyingDataDeserialization_WayPoint
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WayPoint, indicates that the member \ref quality
             of EmptyingDataDeserialization_WayPoint is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WayPoint_qualityFlag = 0x20;
        /** @ingroup EmptyingDataDeserialization_WayPoint
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WayPoint, indicates that the member \ref satCount
             of EmptyingDataDeserialization_WayPoint is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WayPoint_satCountFlag = 0x40;
        /** @ingroup EmptyingDataDeserialization_WayPoint
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WayPoint, indicates that the member \ref height
             of EmptyingDataDeserialization_WayPoint is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WayPoint_heightFlag = 0x80;
        /** @ingroup EmptyingDataDeserialization_WayPoint
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WayPoint, indicates that the member \ref reserved1
             of EmptyingDataDeserialization_WayPoint is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WayPoint_reserved1Flag = 0x100;
        /** @ingroup EmptyingDataDeserialization_WayPoint
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WayPoint, indicates that the member \ref reserved2
             of EmptyingDataDeserialization_WayPoint is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WayPoint_reserved2Flag = 0x200;
        /** @ingroup EmptyingDataDeserialization_WayPoint
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_WayPoint, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_WayPoint is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_WayPoint_unsupportedFlag = (ushort)0x400;


        /** @ingroup EmptyingDataDeserialization_SpecialInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_SpecialInfo, indicates that the member \ref ticksSinceStart
             of EmptyingDataDeserialization_SpecialInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_SpecialInfo_ticksSinceStartFlag = 0x01;
        /** @ingroup EmptyingDataDeserialization_SpecialInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_SpecialInfo, indicates that the member \ref compartment
             of EmptyingDataDeserialization_SpecialInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_SpecialInfo_compartmentFlag = 0x02;
        /** @ingroup EmptyingDataDeserialization_SpecialInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_SpecialInfo, indicates that the member \ref direction
             of EmptyingDataDeserialization_SpecialInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_SpecialInfo_directionFlag = 0x04;
        /** @ingroup EmptyingDataDeserialization_SpecialInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_SpecialInfo, indicates that the member \ref reserved1
             of EmptyingDataDeserialization_SpecialInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_SpecialInfo_reserved1Flag = 0x08;
        /** @ingroup EmptyingDataDeserialization_SpecialInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_SpecialInfo, indicates that the member \ref reserved2
             of EmptyingDataDeserialization_SpecialInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_SpecialInfo_reserved2Flag = 0x10;
        /** @ingroup EmptyingDataDeserialization_SpecialInfo
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_SpecialInfo, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_SpecialInfo is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_SpecialInfo_unsupportedFlag = (ushort)0x020;


        /** @ingroup EmptyingDataDeserialization_UserInput
             */
        public static readonly ushort EmptyingDataDeserialization_UserInput_identifierSize = 16;
        /** @ingroup EmptyingDataDeserialization_UserInput
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_UserInput, indicates that the member \ref string1
             of EmptyingDataDeserialization_UserInput is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_UserInput_string1Flag = 0x03;
        /** @ingroup EmptyingDataDeserialization_UserInput
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_UserInput, indicates that the member \ref string2
             of EmptyingDataDeserialization_UserInput is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_UserInput_string2Flag = 0x0c;
        /** @ingroup EmptyingDataDeserialization_UserInput
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_UserInput, indicates that the member \ref string3
             of EmptyingDataDeserialization_UserInput is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_UserInput_string3Flag = 0x30;
        /** @ingroup EmptyingDataDeserialization_UserInput
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_UserInput, indicates that the member \ref menuId
             of EmptyingDataDeserialization_UserInput is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_UserInput_menuIdFlag = 0x40;
        /** @ingroup EmptyingDataDeserialization_UserInput
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_UserInput, indicates that the member \ref reserved1
             of EmptyingDataDeserialization_UserInput is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_UserInput_reserved1Flag = 0x80;
        /** @ingroup EmptyingDataDeserialization_UserInput
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_UserInput, indicates that the member \ref reserved2
             of EmptyingDataDeserialization_UserInput is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_UserInput_reserved2Flag = 0x100;
        /** @ingroup EmptyingDataDeserialization_UserInput
             This bit, if set in \ref validMemberFlags of EmptyingDataDeserialization_UserInput, indicates that the member \ref unsupportedFlags
             of EmptyingDataDeserialization_UserInput is valid.
             */
        public static readonly ushort EmptyingDataDeserialization_UserInput_unsupportedFlag = (ushort)0x200;

        /** @ingroup EmptyingDataDeserialization
            This member represents the EMPTYINGDATADESERIALIZATIONVERSION which is supported by the EmptyingDataDeserialization module.
            @accu{common/EmptyingDataDeserialization}
            */
        private readonly string EmptyingDataDeserialization_Version = "1.2.1444.0";

        /** @ingroup EmptyingDataDeserialization_Checksum

            Description of EmptyingDataDeserialization_Checksum.
        */
        private static bool EmptyingDataDeserialization_Checksum_isCrc16ccittValid(ref EmptyingDataDeserialization_Checksum pChecksum)
        {
            return (pChecksum.validMemberFlags & EmptyingDataDeserialization_Checksum_crc16ccittFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_Checksum

            Description of EmptyingDataDeserialization_Checksum.
        */
        private static bool EmptyingDataDeserialization_Checksum_isReserved1Valid(ref EmptyingDataDeserialization_Checksum pChecksum)
        {
            return (pChecksum.validMemberFlags & EmptyingDataDeserialization_Checksum_reserved1Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_Checksum

            Description of EmptyingDataDeserialization_Checksum.
        */
        private static bool EmptyingDataDeserialization_Checksum_isReserved2Valid(ref EmptyingDataDeserialization_Checksum pChecksum)
        {
            return (pChecksum.validMemberFlags & EmptyingDataDeserialization_Checksum_reserved2Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_AutoIncrement

            Description of EmptyingDataDeserialization_AutoIncrement.
        */
        private static bool EmptyingDataDeserialization_AutoIncrement_isBsiValid(ref EmptyingDataDeserialization_AutoIncrement pAutoIncrement)
        {
            return (pAutoIncrement.validMemberFlags & EmptyingDataDeserialization_AutoIncrement_bsiFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_AutoIncrement

            Description of EmptyingDataDeserialization_AutoIncrement.
        */
        private static bool EmptyingDataDeserialization_AutoIncrement_isUniqueValid(ref EmptyingDataDeserialization_AutoIncrement pAutoIncrement)
        {
            return (pAutoIncrement.validMemberFlags & EmptyingDataDeserialization_AutoIncrement_uniqueBitFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_AutoIncrement

            Description of EmptyingDataDeserialization_AutoIncrement.
        */
        private static bool EmptyingDataDeserialization_AutoIncrement_isReserved1Valid(ref EmptyingDataDeserialization_AutoIncrement pAutoIncrement)
        {
            return (pAutoIncrement.validMemberFlags & EmptyingDataDeserialization_AutoIncrement_reserved1Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_AutoIncrement

            Description of EmptyingDataDeserialization_AutoIncrement.
        */
        private static bool EmptyingDataDeserialization_AutoIncrement_isReserved2Valid(ref EmptyingDataDeserialization_AutoIncrement pAutoIncrement)
        {
            return (pAutoIncrement.validMemberFlags & EmptyingDataDeserialization_AutoIncrement_reserved2Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_DeviceNumber

            Description of EmptyingDataDeserialization_DeviceNumber.
        */
        private static bool EmptyingDataDeserialization_DeviceNumber_isCustomerNumberValid(ref EmptyingDataDeserialization_DeviceNumber pDeviceNumber)
        {
            return (pDeviceNumber.validMemberFlags & EmptyingDataDeserialization_DeviceNumber_customerNumberFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_DeviceNumber

            Description of EmptyingDataDeserialization_DeviceNumber.
        */
        private static bool EmptyingDataDeserialization_DeviceNumber_isTruckNumberValid(ref EmptyingDataDeserialization_DeviceNumber pDeviceNumber)
        {
            return (pDeviceNumber.validMemberFlags & EmptyingDataDeserialization_DeviceNumber_truckNumberFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_DeviceNumber

            Description of EmptyingDataDeserialization_DeviceNumber.
        */
        private static bool EmptyingDataDeserialization_DeviceNumber_isReserved1Valid(ref EmptyingDataDeserialization_DeviceNumber pDeviceNumber)
        {
            return (pDeviceNumber.validMemberFlags & EmptyingDataDeserialization_DeviceNumber_reserved1Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_DeviceNumber

            Description of EmptyingDataDeserialization_DeviceNumber.
        */
        private static bool EmptyingDataDeserialization_DeviceNumber_isReserved2Valid(ref EmptyingDataDeserialization_DeviceNumber pDeviceNumber)
        {
            return (pDeviceNumber.validMemberFlags & EmptyingDataDeserialization_DeviceNumber_reserved2Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure

            Description of EmptyingDataDeserialization_TimeStructure.
        */
        private static bool EmptyingDataDeserialization_TimeStructure_isSecondsValid(ref EmptyingDataDeserialization_TimeStructure pTimeStructure)
        {
            return (pTimeStructure.validMemberFlags & EmptyingDataDeserialization_TimeStructure_secondsFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure

            Description of EmptyingDataDeserialization_TimeStructure.
        */
        private static bool EmptyingDataDeserialization_TimeStructure_isMinutesValid(ref EmptyingDataDeserialization_TimeStructure pTimeStructure)
        {
            return (pTimeStructure.validMemberFlags & EmptyingDataDeserialization_TimeStructure_minutesFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure

            Description of EmptyingDataDeserialization_TimeStructure.
        */
        private static bool EmptyingDataDeserialization_TimeStructure_isHoursValid(ref EmptyingDataDeserialization_TimeStructure pTimeStructure)
        {
            return (pTimeStructure.validMemberFlags & EmptyingDataDeserialization_TimeStructure_hoursFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure

            Description of EmptyingDataDeserialization_TimeStructure.
        */
        private static bool EmptyingDataDeserialization_TimeStructure_isDaysValid(ref EmptyingDataDeserialization_TimeStructure pTimeStructure)
        {
            return (pTimeStructure.validMemberFlags & EmptyingDataDeserialization_TimeStructure_daysFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure

            Description of EmptyingDataDeserialization_TimeStructure.
        */
        private static bool EmptyingDataDeserialization_TimeStructure_isMonthsValid(ref EmptyingDataDeserialization_TimeStructure pTimeStructure)
        {
            return (pTimeStructure.validMemberFlags & EmptyingDataDeserialization_TimeStructure_monthsFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure

            Description of EmptyingDataDeserialization_TimeStructure.
        */
        private static bool EmptyingDataDeserialization_TimeStructure_isYearsValid(ref EmptyingDataDeserialization_TimeStructure pTimeStructure)
        {
            return (pTimeStructure.validMemberFlags & EmptyingDataDeserialization_TimeStructure_yearsFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure

            Description of EmptyingDataDeserialization_TimeStructure.
        */
        private static bool EmptyingDataDeserialization_TimeStructure_isMillisecondsValid(ref EmptyingDataDeserialization_TimeStructure pTimeStructure)
        {
            return (pTimeStructure.validMemberFlags & EmptyingDataDeserialization_TimeStructure_millisecondsFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure

            Description of EmptyingDataDeserialization_TimeStructure.
        */
        private static bool EmptyingDataDeserialization_TimeStructure_isTimeZoneValid(ref EmptyingDataDeserialization_TimeStructure pTimeStructure)
        {
            return (pTimeStructure.validMemberFlags & EmptyingDataDeserialization_TimeStructure_timeZoneFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure

            Description of EmptyingDataDeserialization_TimeStructure.
        */
        private static bool EmptyingDataDeserialization_TimeStructure_isReserved1Valid(ref EmptyingDataDeserialization_TimeStructure pTimeStructure)
        {
            return (pTimeStructure.validMemberFlags & EmptyingDataDeserialization_TimeStructure_reserved1Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure

            Description of EmptyingDataDeserialization_TimeStructure.
        */
        private static bool EmptyingDataDeserialization_TimeStructure_isReserved2Valid(ref EmptyingDataDeserialization_TimeStructure pTimeStructure)
        {
            return (pTimeStructure.validMemberFlags & EmptyingDataDeserialization_TimeStructure_reserved2Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TransponderInfo

            Description of EmptyingDataDeserialization_TransponderInfo.
        */
        private static bool EmptyingDataDeserialization_TransponderInfo_isIdentifierValid(ref EmptyingDataDeserialization_TransponderInfo pTransponderInfo)
        {
            // The identifier flag is two bits (0x03), so both must be set. With only 0x01 or only
            // 0x02 the identifier block is skipped, and no length byte is consumed.
            return (pTransponderInfo.validMemberFlags & EmptyingDataDeserialization_TransponderInfo_identifierFlag) == EmptyingDataDeserialization_TransponderInfo_identifierFlag;
        }

        /** @ingroup EmptyingDataDeserialization_TransponderInfo

            Description of EmptyingDataDeserialization_TransponderInfo.
        */
        private static bool EmptyingDataDeserialization_TransponderInfo_isChecksumValid(ref EmptyingDataDeserialization_TransponderInfo pTransponderInfo)
        {
            return (pTransponderInfo.validMemberFlags & EmptyingDataDeserialization_TransponderInfo_checksumFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TransponderInfo

            Description of EmptyingDataDeserialization_TransponderInfo.
        */
        private static bool EmptyingDataDeserialization_TransponderInfo_isTypeValid(ref EmptyingDataDeserialization_TransponderInfo pTransponderInfo)
        {
            return (pTransponderInfo.validMemberFlags & EmptyingDataDeserialization_TransponderInfo_typeFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TransponderInfo

            Description of EmptyingDataDeserialization_TransponderInfo.
        */
        private static bool EmptyingDataDeserialization_TransponderInfo_isClassificationValid(ref EmptyingDataDeserialization_TransponderInfo pTransponderInfo)
        {
            return (pTransponderInfo.validMemberFlags & EmptyingDataDeserialization_TransponderInfo_classificationFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TransponderInfo

            Description of EmptyingDataDeserialization_TransponderInfo.
        */
        private static bool EmptyingDataDeserialization_TransponderInfo_isReserved1Valid(ref EmptyingDataDeserialization_TransponderInfo pTransponderInfo)
        {
            return (pTransponderInfo.validMemberFlags & EmptyingDataDeserialization_TransponderInfo_reserved1Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_TransponderInfo

            Description of EmptyingDataDeserialization_TransponderInfo.
        */
        private static bool EmptyingDataDeserialization_TransponderInfo_isReserved2Valid(ref EmptyingDataDeserialization_TransponderInfo pTransponderInfo)
        {
            return (pTransponderInfo.validMemberFlags & EmptyingDataDeserialization_TransponderInfo_reserved2Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeightValue

            Description of EmptyingDataDeserialization_WeightValue.
        */
        private static bool EmptyingDataDeserialization_WeightValue_isValueValid(ref EmptyingDataDeserialization_WeightValue pWeightValue)
        {
            return (pWeightValue.validMemberFlags & EmptyingDataDeserialization_WeightValue_valueFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeightValue

            Description of EmptyingDataDeserialization_WeightValue.
        */
        private static bool EmptyingDataDeserialization_WeightValue_isDecimalsValid(ref EmptyingDataDeserialization_WeightValue pWeightValue)
        {
            return (pWeightValue.validMemberFlags & EmptyingDataDeserialization_WeightValue_decimalsFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeightValue

            Description of EmptyingDataDeserialization_WeightValue.
        */
        private static bool EmptyingDataDeserialization_WeightValue_isUnitValid(ref EmptyingDataDeserialization_WeightValue pWeightValue)
        {
            return (pWeightValue.validMemberFlags & EmptyingDataDeserialization_WeightValue_unitFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeightValue

            Description of EmptyingDataDeserialization_WeightValue.
        */
        private static bool EmptyingDataDeserialization_WeightValue_isReserved1Valid(ref EmptyingDataDeserialization_WeightValue pWeightValue)
        {
            return (pWeightValue.validMemberFlags & EmptyingDataDeserialization_WeightValue_reserved1Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeightValue

            Description of EmptyingDataDeserialization_WeightValue.
        */
        private static bool EmptyingDataDeserialization_WeightValue_isReserved2Valid(ref EmptyingDataDeserialization_WeightValue pWeightValue)
        {
            return (pWeightValue.validMemberFlags & EmptyingDataDeserialization_WeightValue_reserved2Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo

            Description of EmptyingDataDeserialization_WeighingInfo.
        */
        private static bool EmptyingDataDeserialization_WeighingInfo_isVehicleRegistrationPlateValid(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            // The registration-plate flag is two bits (0x03) and both must be set, the same rule
            // as for the transponder identifier.
            return (pWeighingInfo.validMemberFlags & EmptyingDataDeserialization_WeighingInfo_vehicleRegistrationPlateFlag) == EmptyingDataDeserialization_WeighingInfo_vehicleRegistrationPlateFlag;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo

            Description of EmptyingDataDeserialization_WeighingInfo.
        */
        private static bool EmptyingDataDeserialization_WeighingInfo_isSubsidaryIdValid(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            return (pWeighingInfo.validMemberFlags & EmptyingDataDeserialization_WeighingInfo_subsidaryIdFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo

            Description of EmptyingDataDeserialization_WeighingInfo.
        */
        private static bool EmptyingDataDeserialization_WeighingInfo_isBruttoValid(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            return (pWeighingInfo.validMemberFlags & EmptyingDataDeserialization_WeighingInfo_bruttoFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo

            Description of EmptyingDataDeserialization_WeighingInfo.
        */
        private static bool EmptyingDataDeserialization_WeighingInfo_isNettoValid(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            return (pWeighingInfo.validMemberFlags & EmptyingDataDeserialization_WeighingInfo_nettoFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo

            Description of EmptyingDataDeserialization_WeighingInfo.
        */
        private static bool EmptyingDataDeserialization_WeighingInfo_isTaraValid(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            return (pWeighingInfo.validMemberFlags & EmptyingDataDeserialization_WeighingInfo_taraFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo

            Description of EmptyingDataDeserialization_WeighingInfo.
        */
        private static bool EmptyingDataDeserialization_WeighingInfo_isStatusValid(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            return (pWeighingInfo.validMemberFlags & EmptyingDataDeserialization_WeighingInfo_statusFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo

            Description of EmptyingDataDeserialization_WeighingInfo.
        */
        private static bool EmptyingDataDeserialization_WeighingInfo_isTimeStructureValid(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            return (pWeighingInfo.validMemberFlags & EmptyingDataDeserialization_WeighingInfo_timeStructureFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo

            Description of EmptyingDataDeserialization_WeighingInfo.
        */
        private static bool EmptyingDataDeserialization_WeighingInfo_isIdValid(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            return (pWeighingInfo.validMemberFlags & EmptyingDataDeserialization_WeighingInfo_idFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo

            Description of EmptyingDataDeserialization_WeighingInfo.
        */
        private static bool EmptyingDataDeserialization_WeighingInfo_isErrorCodeValid(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            return (pWeighingInfo.validMemberFlags & EmptyingDataDeserialization_WeighingInfo_errorCodeFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo

            Description of EmptyingDataDeserialization_WeighingInfo.
        */
        private static bool EmptyingDataDeserialization_WeighingInfo_isScaleNumberValid(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            return (pWeighingInfo.validMemberFlags & EmptyingDataDeserialization_WeighingInfo_scaleNumberFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo

            Description of EmptyingDataDeserialization_WeighingInfo.
        */
        private static bool EmptyingDataDeserialization_WeighingInfo_isReserved1Valid(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            return (pWeighingInfo.validMemberFlags & EmptyingDataDeserialization_WeighingInfo_reserved1Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo

            Description of EmptyingDataDeserialization_WeighingInfo.
        */
        private static bool EmptyingDataDeserialization_WeighingInfo_isReserved2Valid(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            return (pWeighingInfo.validMemberFlags & EmptyingDataDeserialization_WeighingInfo_reserved2Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_KeyValue

            Description of EmptyingDataDeserialization_KeyValue.
        */
        private static bool EmptyingDataDeserialization_KeyValue_isKey16BitValid(ref EmptyingDataDeserialization_KeyValue pKeyValue)
        {
            return (pKeyValue.validMemberFlags & EmptyingDataDeserialization_KeyValue_key16BitFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_KeyValue

            Description of EmptyingDataDeserialization_KeyValue.
        */
        private static bool EmptyingDataDeserialization_KeyValue_isValue16BitValid(ref EmptyingDataDeserialization_KeyValue pKeyValue)
        {
            return (pKeyValue.validMemberFlags & EmptyingDataDeserialization_KeyValue_value16BitFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_AdditionalInfo

            Description of EmptyingDataDeserialization_AdditionalInfo.
        */
        private static bool EmptyingDataDeserialization_AdditionalInfo_isKeyValueListValid(ref EmptyingDataDeserialization_AdditionalInfo pAdditionalInfo)
        {
            // The key/value list flag is two bits (0x03) and both must be set before the count
            // byte is read.
            return (pAdditionalInfo.validMemberFlags & EmptyingDataDeserialization_AdditionalInfo_keyValueListFlag) == EmptyingDataDeserialization_AdditionalInfo_keyValueListFlag;
        }

        /** @ingroup EmptyingDataDeserialization_AdditionalInfo

            Description of EmptyingDataDeserialization_AdditionalInfo.
        */
        private static bool EmptyingDataDeserialization_AdditionalInfo_isReserved1Valid(ref EmptyingDataDeserialization_AdditionalInfo pAdditionalInfo)
        {
            return (pAdditionalInfo.validMemberFlags & EmptyingDataDeserialization_AdditionalInfo_reserved1Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_AdditionalInfo

            Description of EmptyingDataDeserialization_AdditionalInfo.
        */
        private static bool EmptyingDataDeserialization_AdditionalInfo_isReserved2Valid(ref EmptyingDataDeserialization_AdditionalInfo pAdditionalInfo)
        {
            return (pAdditionalInfo.validMemberFlags & EmptyingDataDeserialization_AdditionalInfo_reserved2Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint

            Description of EmptyingDataDeserialization_WayPoint.
        */
        private static bool EmptyingDataDeserialization_WayPoint_isTimeStructureValid(ref EmptyingDataDeserialization_WayPoint pWayPoint)
        {
            return (pWayPoint.validMemberFlags & EmptyingDataDeserialization_WayPoint_timeStructureFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint

            Description of EmptyingDataDeserialization_WayPoint.
        */
        private static bool EmptyingDataDeserialization_WayPoint_isLatitudeValid(ref EmptyingDataDeserialization_WayPoint pWayPoint)
        {
            return (pWayPoint.validMemberFlags & EmptyingDataDeserialization_WayPoint_latitudeFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint

            Description of EmptyingDataDeserialization_WayPoint.
        */
        private static bool EmptyingDataDeserialization_WayPoint_isLongitudeValid(ref EmptyingDataDeserialization_WayPoint pWayPoint)
        {
            return (pWayPoint.validMemberFlags & EmptyingDataDeserialization_WayPoint_longitudeFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint

            Description of EmptyingDataDeserialization_WayPoint.
        */
        private static bool EmptyingDataDeserialization_WayPoint_isHeadingValid(ref EmptyingDataDeserialization_WayPoint pWayPoint)
        {
            return (pWayPoint.validMemberFlags & EmptyingDataDeserialization_WayPoint_headingFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint

            Description of EmptyingDataDeserialization_WayPoint.
        */
        private static bool EmptyingDataDeserialization_WayPoint_isSpeedValid(ref EmptyingDataDeserialization_WayPoint pWayPoint)
        {
            return (pWayPoint.validMemberFlags & EmptyingDataDeserialization_WayPoint_speedFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint

            Description of EmptyingDataDeserialization_WayPoint.
        */
        private static bool EmptyingDataDeserialization_WayPoint_isQualityValid(ref EmptyingDataDeserialization_WayPoint pWayPoint)
        {
            return (pWayPoint.validMemberFlags & EmptyingDataDeserialization_WayPoint_qualityFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint

            Description of EmptyingDataDeserialization_WayPoint.
        */
        private static bool EmptyingDataDeserialization_WayPoint_isSatCountValid(ref EmptyingDataDeserialization_WayPoint pWayPoint)
        {
            return (pWayPoint.validMemberFlags & EmptyingDataDeserialization_WayPoint_satCountFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint

            Description of EmptyingDataDeserialization_WayPoint.
        */
        private static bool EmptyingDataDeserialization_WayPoint_isHeightValid(ref EmptyingDataDeserialization_WayPoint pWayPoint)
        {
            return (pWayPoint.validMemberFlags & EmptyingDataDeserialization_WayPoint_heightFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint

            Description of EmptyingDataDeserialization_WayPoint.
        */
        private static bool EmptyingDataDeserialization_WayPoint_isReserved1Valid(ref EmptyingDataDeserialization_WayPoint pWayPoint)
        {
            return (pWayPoint.validMemberFlags & EmptyingDataDeserialization_WayPoint_reserved1Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint

            Description of EmptyingDataDeserialization_WayPoint.
        */
        private static bool EmptyingDataDeserialization_WayPoint_isReserved2Valid(ref EmptyingDataDeserialization_WayPoint pWayPoint)
        {
            return (pWayPoint.validMemberFlags & EmptyingDataDeserialization_WayPoint_reserved2Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_SpecialInfo

            Description of EmptyingDataDeserialization_SpecialInfo.
        */
        private static bool EmptyingDataDeserialization_SpecialInfo_isTicksSinceStartValid(ref EmptyingDataDeserialization_SpecialInfo pSpecialInfo)
        {
            return (pSpecialInfo.validMemberFlags & EmptyingDataDeserialization_SpecialInfo_ticksSinceStartFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_SpecialInfo

            Description of EmptyingDataDeserialization_SpecialInfo.
        */
        private static bool EmptyingDataDeserialization_SpecialInfo_isCompartmentValid(ref EmptyingDataDeserialization_SpecialInfo pSpecialInfo)
        {
            return (pSpecialInfo.validMemberFlags & EmptyingDataDeserialization_SpecialInfo_compartmentFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_SpecialInfo

            Description of EmptyingDataDeserialization_SpecialInfo.
        */
        private static bool EmptyingDataDeserialization_SpecialInfo_isDirectionValid(ref EmptyingDataDeserialization_SpecialInfo pSpecialInfo)
        {
            return (pSpecialInfo.validMemberFlags & EmptyingDataDeserialization_SpecialInfo_directionFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_SpecialInfo

            Description of EmptyingDataDeserialization_SpecialInfo.
        */
        private static bool EmptyingDataDeserialization_SpecialInfo_isReserved1Valid(ref EmptyingDataDeserialization_SpecialInfo pSpecialInfo)
        {
            return (pSpecialInfo.validMemberFlags & EmptyingDataDeserialization_SpecialInfo_reserved1Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_SpecialInfo

            Description of EmptyingDataDeserialization_SpecialInfo.
        */
        private static bool EmptyingDataDeserialization_SpecialInfo_isReserved2Valid(ref EmptyingDataDeserialization_SpecialInfo pSpecialInfo)
        {
            return (pSpecialInfo.validMemberFlags & EmptyingDataDeserialization_SpecialInfo_reserved2Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_UserInput

            Description of EmptyingDataDeserialization_UserInput.
        */
        private static bool EmptyingDataDeserialization_UserInput_isString1Valid(ref EmptyingDataDeserialization_UserInput pUserInput)
        {
            // string1 uses bits 0x03, and both must be set for the string to be read.
            return (pUserInput.validMemberFlags & EmptyingDataDeserialization_UserInput_string1Flag) == EmptyingDataDeserialization_UserInput_string1Flag;
        }

        /** @ingroup EmptyingDataDeserialization_UserInput

            Description of EmptyingDataDeserialization_UserInput.
        */
        private static bool EmptyingDataDeserialization_UserInput_isString2Valid(ref EmptyingDataDeserialization_UserInput pUserInput)
        {
            // string2 uses bits 0x0C, and both must be set.
            return (pUserInput.validMemberFlags & EmptyingDataDeserialization_UserInput_string2Flag) == EmptyingDataDeserialization_UserInput_string2Flag;
        }

        /** @ingroup EmptyingDataDeserialization_UserInput

            Description of EmptyingDataDeserialization_UserInput.
        */
        private static bool EmptyingDataDeserialization_UserInput_isString3Valid(ref EmptyingDataDeserialization_UserInput pUserInput)
        {
            // string3 uses bits 0x30, and both must be set.
            return (pUserInput.validMemberFlags & EmptyingDataDeserialization_UserInput_string3Flag) == EmptyingDataDeserialization_UserInput_string3Flag;
        }

        /** @ingroup EmptyingDataDeserialization_UserInput

            Description of EmptyingDataDeserialization_UserInput.
        */
        private static bool EmptyingDataDeserialization_UserInput_isMenuIdValid(ref EmptyingDataDeserialization_UserInput pUserInput)
        {
            return (pUserInput.validMemberFlags & EmptyingDataDeserialization_UserInput_menuIdFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_UserInput

            Description of EmptyingDataDeserialization_UserInput.
        */
        private static bool EmptyingDataDeserialization_UserInput_isReserved1Valid(ref EmptyingDataDeserialization_UserInput pUserInput)
        {
            return (pUserInput.validMemberFlags & EmptyingDataDeserialization_UserInput_reserved1Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_UserInput

            Description of EmptyingDataDeserialization_UserInput.
        */
        private static bool EmptyingDataDeserialization_UserInput_isReserved2Valid(ref EmptyingDataDeserialization_UserInput pUserInput)
        {
            return (pUserInput.validMemberFlags & EmptyingDataDeserialization_UserInput_reserved2Flag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_EventData

            Description of EmptyingDataDeserialization_EventData.
        */
        private static bool EmptyingDataDeserialization_EventData_isChecksumValid(ref EmptyingDataDeserialization_EventData pEventData)
        {
            return (pEventData.validMemberFlags & EmptyingDataDeserialization_EventData_checksumFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_EventData

            Description of EmptyingDataDeserialization_EventData.
        */
        private static bool EmptyingDataDeserialization_EventData_isAutoIncrementValid(ref EmptyingDataDeserialization_EventData pEventData)
        {
            return (pEventData.validMemberFlags & EmptyingDataDeserialization_EventData_autoIncrementFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_EventData

            Description of EmptyingDataDeserialization_EventData.
        */
        private static bool EmptyingDataDeserialization_EventData_isDeviceNumberValid(ref EmptyingDataDeserialization_EventData pEventData)
        {
            return (pEventData.validMemberFlags & EmptyingDataDeserialization_EventData_deviceNumberFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_EventData

            Description of EmptyingDataDeserialization_EventData.
        */
        private static bool EmptyingDataDeserialization_EventData_isTimeStructureValid(ref EmptyingDataDeserialization_EventData pEventData)
        {
            return (pEventData.validMemberFlags & EmptyingDataDeserialization_EventData_timeStructureFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_EventData

            Description of EmptyingDataDeserialization_EventData.
        */
        private static bool EmptyingDataDeserialization_EventData_isTransponderInfoValid(ref EmptyingDataDeserialization_EventData pEventData)
        {
            return (pEventData.validMemberFlags & EmptyingDataDeserialization_EventData_transponderInfoFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_EventData

            Description of EmptyingDataDeserialization_EventData.
        */
        private static bool EmptyingDataDeserialization_EventData_isWeighingInfoValid(ref EmptyingDataDeserialization_EventData pEventData)
        {
            return (pEventData.validMemberFlags & EmptyingDataDeserialization_EventData_weighingInfoFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_EventData

            Description of EmptyingDataDeserialization_EventData.
        */
        private static bool EmptyingDataDeserialization_EventData_isAdditionalInfoValid(ref EmptyingDataDeserialization_EventData pEventData)
        {
            return (pEventData.validMemberFlags & EmptyingDataDeserialization_EventData_additionalInfoFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_EventData

            Description of EmptyingDataDeserialization_EventData.
        */
        private static bool EmptyingDataDeserialization_EventData_isWayPointValid(ref EmptyingDataDeserialization_EventData pEventData)
        {
            return (pEventData.validMemberFlags & EmptyingDataDeserialization_EventData_wayPointFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_EventData

            Description of EmptyingDataDeserialization_EventData.
        */
        private static bool EmptyingDataDeserialization_EventData_isSpecialInfoValid(ref EmptyingDataDeserialization_EventData pEventData)
        {
            return (pEventData.validMemberFlags & EmptyingDataDeserialization_EventData_specialInfoFlag) != 0;
        }

        /** @ingroup EmptyingDataDeserialization_EventData

            Description of EmptyingDataDeserialization_EventData.
        */
        private static bool EmptyingDataDeserialization_EventData_isUserInputValid(ref EmptyingDataDeserialization_EventData pEventData)
        {
            return (pEventData.validMemberFlags & EmptyingDataDeserialization_EventData_userInputFlag) != 0;
        }


        /** @ingroup EmptyingDataDeserialization_Checksum
         */
        private static void Checksum_clear(ref EmptyingDataDeserialization_Checksum pChecksum)
        {
            pChecksum.validMemberFlags = 0;
            pChecksum.crc16ccitt = 0;
            pChecksum.reserved1 = 0;
            pChecksum.reserved2 = 0;
        }

        /** @ingroup EmptyingDataDeserialization_AutoIncrement
         */
        private static void AutoIncrement_clear(ref EmptyingDataDeserialization_AutoIncrement pAutoIncrement)
        {
            pAutoIncrement.validMemberFlags = 0;
            pAutoIncrement.bsi = 0;
            pAutoIncrement.unique = 0;
            pAutoIncrement.reserved1 = 0;
            pAutoIncrement.reserved2 = 0;
        }

        /** @ingroup EmptyingDataDeserialization_DeviceNumber
         */
        private static void DeviceNumber_clear(ref EmptyingDataDeserialization_DeviceNumber pDeviceNumber)
        {
            pDeviceNumber.validMemberFlags = 0;
            pDeviceNumber.customerNumber = 0;
            pDeviceNumber.truckNumber = 0;
            pDeviceNumber.reserved1 = 0;
            pDeviceNumber.reserved2 = 0;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure
         */
        private static void TimeStructure_clear(ref EmptyingDataDeserialization_TimeStructure pTimeStructure)
        {
            pTimeStructure.validMemberFlags = 0;
            pTimeStructure.seconds = 0;
            pTimeStructure.minutes = 0;
            pTimeStructure.hours = 0;
            pTimeStructure.days = 0;
            pTimeStructure.months = 0;
            pTimeStructure.years = 0;
            pTimeStructure.milliseconds = 0;
            pTimeStructure.timeZone = 0;
            pTimeStructure.reserved1 = 0;
            pTimeStructure.reserved2 = 0;
        }

        /** @ingroup EmptyingDataDeserialization_TransponderInfo
         */
        private static void TransponderInfo_clear(ref EmptyingDataDeserialization_TransponderInfo pTransponderInfo)
        {
            pTransponderInfo.validMemberFlags = 0;
            pTransponderInfo.identifierLen = 0;
            // Identifier bytes are zeroed so a shorter identifier read later does not keep bytes
            // from an earlier frame.
            Array.Clear(pTransponderInfo.identifier, 0, pTransponderInfo.identifier.Length);
            pTransponderInfo.checksum = 0;
            pTransponderInfo.type = 0;
            pTransponderInfo.classification = 0;
            pTransponderInfo.reserved1 = 0;
            pTransponderInfo.reserved2 = 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeightValue
         */
        private static void WeightValue_clear(ref EmptyingDataDeserialization_WeightValue pWeightValue)
        {
            pWeightValue.validMemberFlags = 0;
            pWeightValue.value = 0;
            pWeightValue.decimals = 0;
            pWeightValue.unit = 0;
            pWeightValue.reserved1 = 0;
            pWeightValue.reserved2 = 0;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo
         */
        private static void WeighingInfo_clear(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo)
        {
            pWeighingInfo.validMemberFlags = 0;
            pWeighingInfo.vehicleRegistrationPlateLen = 0;
            // Plate bytes are zeroed for the same reason: reads copy only identifierLen-many
            // bytes.
            Array.Clear(pWeighingInfo.vehicleRegistrationPlate, 0, pWeighingInfo.vehicleRegistrationPlate.Length);
            pWeighingInfo.subsidaryId = 0;
            // The nested weight and time objects are cleared in place, not replaced, so references
            // taken to them stay valid.
            WeightValue_clear(ref pWeighingInfo.brutto);
            WeightValue_clear(ref pWeighingInfo.netto);
            WeightValue_clear(ref pWeighingInfo.tara);
            pWeighingInfo.status = 0;
            TimeStructure_clear(ref pWeighingInfo.timeStructure);
            pWeighingInfo.id = 0;
            pWeighingInfo.errorCode = 0;
            pWeighingInfo.scaleNumber = 0;
            pWeighingInfo.reserved1 = 0;
            pWeighingInfo.reserved2 = 0;
        }

        /** @ingroup EmptyingDataDeserialization_AdditionalInfo
         */
        private static void AdditionalInfo_clear(ref EmptyingDataDeserialization_AdditionalInfo pAdditionalInfo)
        {
            pAdditionalInfo.validMemberFlags = 0;
            pAdditionalInfo.keyValueListLen = 0;
            Array.Clear(pAdditionalInfo.keyValueList, 0, pAdditionalInfo.keyValueList.Length);
            for (int i = 0; i < pAdditionalInfo.keyValueList.Length; i++)
            {
                // Array.Clear leaves every slot null. Fresh KeyValue objects are put in because
                // KeyValue_deserialize returns ERROR_ARGUMENT1 for a null entry. The field
                // initializer allocates only the array, so open must run before load, or a frame
                // with a key/value list fails.
                pAdditionalInfo.keyValueList[i] = new EmptyingDataDeserialization_KeyValue();
            }
            pAdditionalInfo.reserved1 = 0;
            pAdditionalInfo.reserved2 = 0;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint
         */
        private static void WayPoint_clear(ref EmptyingDataDeserialization_WayPoint pWayPoint)
        {
            pWayPoint.validMemberFlags = 0;
            TimeStructure_clear(ref pWayPoint.timeStructure);
            pWayPoint.latitude = 0.0f;
            pWayPoint.longitude = 0.0f;
            pWayPoint.heading = 0.0f;
            pWayPoint.speed = 0.0f;
            pWayPoint.quality = 0;
            pWayPoint.satCount = 0;
            pWayPoint.height = 0.0f;
            pWayPoint.reserved1 = 0;
            pWayPoint.reserved2 = 0;
        }

        /** @ingroup EmptyingDataDeserialization_SpecialInfo
         */
        private static void SpecialInfo_clear(ref EmptyingDataDeserialization_SpecialInfo pSpecialInfo)
        {
            pSpecialInfo.validMemberFlags = 0;
            pSpecialInfo.ticksSinceStart = 0;
            pSpecialInfo.compartment = 0;
            pSpecialInfo.direction = 0;
            pSpecialInfo.reserved1 = 0;
            pSpecialInfo.reserved2 = 0;
        }

        /** @ingroup EmptyingDataDeserialization_UserInput
         */
        private static void UserInput_clear(ref EmptyingDataDeserialization_UserInput pUserInput)
        {
            pUserInput.validMemberFlags = 0;
            pUserInput.string1Len = 0;
            // The char buffers are zeroed so a shorter string read later ends in '\0' characters
            // rather than leftovers from an earlier frame.
            Array.Clear(pUserInput.string1, 0, pUserInput.string1.Length);
            pUserInput.string2Len = 0;
            Array.Clear(pUserInput.string2, 0, pUserInput.string2.Length);
            pUserInput.string3Len = 0;
            Array.Clear(pUserInput.string3, 0, pUserInput.string3.Length);
            pUserInput.menuId = 0;
            pUserInput.reserved1 = 0;
            pUserInput.reserved2 = 0;
        }

        /** @ingroup EmptyingDataDeserialization_EventData
         */
        private static void EventData_clear(ref EmptyingDataDeserialization_EventData pEventData)
        {
            // This clears every section, including nested ones, so fields whose flag is not set
            // read as 0 after a new load.
            pEventData.validMemberFlags = 0;
            Checksum_clear(ref pEventData.checksum);
            AutoIncrement_clear(ref pEventData.autoIncrement);
            DeviceNumber_clear(ref pEventData.deviceNumber);
            TimeStructure_clear(ref pEventData.timeStructure);
            TransponderInfo_clear(ref pEventData.transponderInfo);
            WeighingInfo_clear(ref pEventData.weighingInfo);
            AdditionalInfo_clear(ref pEventData.additionalInfo);
            WayPoint_clear(ref pEventData.wayPoint);
            SpecialInfo_clear(ref pEventData.specialInfo);
            UserInput_clear(ref pEventData.userInput);
        }

        /** @ingroup EmptyingDataDeserialization
        */
        public static uint EmptyingDataDeserialization_open(ref EmptyingDataDeserialization pEmptyingDataDeserialization)

        {
            // open resets the object and fills the key/value slots; load depends on this having
            // run first. pEmptyingDataDeserialization is not null-checked here, unlike in load.
            pEmptyingDataDeserialization.version = 0;
            pEmptyingDataDeserialization.info = 0;
            pEmptyingDataDeserialization.state = EmptyingDataDeserializationState.EMPTYINGDATADESERIALIZATIONSTATE_OPENED;
            EventData_clear(ref pEmptyingDataDeserialization.eventData);
            return EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;
        }

        /// <summary>
        /// Fletcher-16 over len bytes starting at startIndex. The low byte of the result is the
        /// running sum modulo 255 and the high byte is the sum of those running sums modulo 255.
        /// For the bytes {1, 2}, sum1 goes 1 then 3 and sum2 goes 1 then 4, so the result is
        /// 0x0403. A len of zero returns 0.
        /// </summary>
        private static ushort Fletcher16(byte[] pData, int startIndex, int len)
        {
            int index = startIndex;
            ushort sum1 = 0;
            uint sum2 = 0;

            while (len-- != 0)
            {
                sum1 += pData[index];
                ++index;
                // sum1 is folded as it goes, so it stays in 0..254 and the ushort never overflows.
                // A byte that brings it to exactly 255 folds it to 0.
                if (sum1 >= 255)
                {
                    sum1 -= 255;
                }
                // sum2 is a uint and adds at most 254 per byte, so it is reduced only once at the
                // end. Inputs are capped at 512 bytes in the load method, far below the point
                // where it could wrap.
                sum2 += sum1;
            }

            sum2 %= 255;

            // The high byte comes from sum2 and the low byte from sum1. The stored checksum is
            // read with BitConverter in host byte order and compared to this value, so both sides
            // must use the same order.
            return (ushort)(sum1 | ((ushort)sum2 << 8));
        }

        /// <summary>
        /// Validates the frame envelope before any field is decoded: start marker, version padding,
        /// declared length, end marker and checksum, in that order. It returns the first failing
        /// error code, or CODE_SUCCESS. The indices it reads come from the declared length, so the
        /// buffer must hold at least byteStreamLen bytes.
        /// </summary>
        private static uint Check(byte[] pByteStream, uint byteStreamLen, byte pattern)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            int byteStreamIterator = 0;
            byte startPattern;
            ushort fletcherChecksum;

            startPattern = pByteStream[byteStreamIterator];
            ++byteStreamIterator;
            // A wrong first byte fails at once with ERROR_BYTESTREAMWRONGSTARTPATTERN (5511).
            if (startPattern != pattern)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGSTARTPATTERN;
                return ret;
            }


            byte versionNibbles = pByteStream[byteStreamIterator];
            byteStreamIterator++;
            byte version = (byte)((versionNibbles) & 0xF);
            // Only the low nibble carries the version. A non-zero high nibble rejects the frame,
            // but the low-nibble value itself is not checked here.
            byte padding = (byte)(versionNibbles >> 4);
            if (padding != 0)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGVERSIONNUMBER;
                return ret;
            }


            // Despite its name, this field is the total frame length including markers, read as a
            // 16-bit host-order value at offset 2. It must equal byteStreamLen exactly.
            fletcherChecksum = BitConverter.ToUInt16(pByteStream, byteStreamIterator);
            byteStreamIterator += 2;
            if (fletcherChecksum != byteStreamLen || fletcherChecksum < 8)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGLENGTH;
                return ret;
            }


            // The end marker is the last byte of the frame and must equal the start marker.
            // Because the only caller passes 0xED, both ends must be 0xED.
            byteStreamIterator = (int)fletcherChecksum - 1;
            // The end marker is read at length-1, after the length has been confirmed to match
            // byteStreamLen.
            if (pByteStream[byteStreamIterator] != startPattern)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGENDPATTERN;
                return ret;
            }


            // Checksum rule: the two bytes at length-4 must equal Fletcher16 over the bytes from
            // offset 4, counted as length-8. That range is everything between the 4-byte header
            // (start, version, length) and the 4-byte trailer (checksum, info, end). For a
            // 100-byte frame the checked bytes are 4..95 (92 bytes), the checksum sits at 96..97,
            // INFO at 98 and the end marker at 99.
            if (BitConverter.ToUInt16(pByteStream, (int)fletcherChecksum - 4) != Fletcher16(pByteStream, 4, (ushort)(fletcherChecksum - 8)))
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGCHECKSUM;
                return ret;
            }


            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }


        /** @ingroup EmptyingDataDeserialization_Checksum
        */
        private static uint Checksum_deserialize(ref EmptyingDataDeserialization_Checksum pChecksum, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pChecksum == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            // Work on a local copy of the index and commit it to pIndex only after every check
            // passes. A failed section then leaves the caller's position untouched.
            int pByteStreamIterator = pIndex;
            // Every section begins with a 16-bit flag word. Members follow only for set bits, in
            // the fixed order of the if-blocks below. Reordering the blocks changes the wire
            // format.
            pChecksum.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            if (EmptyingDataDeserialization_Checksum_isCrc16ccittValid(ref pChecksum))
            {
                pChecksum.crc16ccitt = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 2;
            }
            if (EmptyingDataDeserialization_Checksum_isReserved1Valid(ref pChecksum))
            {
                pChecksum.reserved1 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_Checksum_isReserved2Valid(ref pChecksum))
            {
                pChecksum.reserved2 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }

            // The unsupported check runs after the members are read. Any flag word at or above
            // 0x08 fails, even though reading may already have advanced the local index. pIndex is
            // written only on success, so the caller's position stays where the section began.
            if (pChecksum.validMemberFlags >= EmptyingDataDeserialization_Checksum_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSCHECKSUM;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization_AutoIncrement
        */
        private static uint AutoIncrement_deserialize(ref EmptyingDataDeserialization_AutoIncrement pAutoIncrement, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pAutoIncrement == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            int pByteStreamIterator = pIndex;
            pAutoIncrement.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            if (EmptyingDataDeserialization_AutoIncrement_isBsiValid(ref pAutoIncrement))
            {
                pAutoIncrement.bsi = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_AutoIncrement_isUniqueValid(ref pAutoIncrement))
            {
                pAutoIncrement.unique = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_AutoIncrement_isReserved1Valid(ref pAutoIncrement))
            {
                pAutoIncrement.reserved1 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_AutoIncrement_isReserved2Valid(ref pAutoIncrement))
            {
                pAutoIncrement.reserved2 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }

            // Auto-increment flags must stay below 0x10.
            if (pAutoIncrement.validMemberFlags >= EmptyingDataDeserialization_AutoIncrement_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSAUTOINCREMENT;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization_DeviceNumber
        */
        private static uint DeviceNumber_deserialize(ref EmptyingDataDeserialization_DeviceNumber pDeviceNumber, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pDeviceNumber == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            int pByteStreamIterator = pIndex;
            pDeviceNumber.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            if (EmptyingDataDeserialization_DeviceNumber_isCustomerNumberValid(ref pDeviceNumber))
            {
                pDeviceNumber.customerNumber = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 2;
            }
            if (EmptyingDataDeserialization_DeviceNumber_isTruckNumberValid(ref pDeviceNumber))
            {
                pDeviceNumber.truckNumber = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 2;
            }
            if (EmptyingDataDeserialization_DeviceNumber_isReserved1Valid(ref pDeviceNumber))
            {
                pDeviceNumber.reserved1 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_DeviceNumber_isReserved2Valid(ref pDeviceNumber))
            {
                pDeviceNumber.reserved2 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }

            // Device-number flags must stay below 0x10.
            if (pDeviceNumber.validMemberFlags >= EmptyingDataDeserialization_DeviceNumber_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSDEVICENUMBER;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization_TimeStructure
        */
        private static uint TimeStructure_deserialize(ref EmptyingDataDeserialization_TimeStructure pTimeStructure, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pTimeStructure == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            int pByteStreamIterator = pIndex;
            pTimeStructure.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            if (EmptyingDataDeserialization_TimeStructure_isSecondsValid(ref pTimeStructure))
            {
                pTimeStructure.seconds = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_TimeStructure_isMinutesValid(ref pTimeStructure))
            {
                pTimeStructure.minutes = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_TimeStructure_isHoursValid(ref pTimeStructure))
            {
                pTimeStructure.hours = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_TimeStructure_isDaysValid(ref pTimeStructure))
            {
                pTimeStructure.days = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_TimeStructure_isMonthsValid(ref pTimeStructure))
            {
                pTimeStructure.months = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_TimeStructure_isYearsValid(ref pTimeStructure))
            {
                pTimeStructure.years = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 2;
            }
            if (EmptyingDataDeserialization_TimeStructure_isMillisecondsValid(ref pTimeStructure))
            {
                pTimeStructure.milliseconds = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 2;
            }
            if (EmptyingDataDeserialization_TimeStructure_isTimeZoneValid(ref pTimeStructure))
            {
                // The time zone is signed, so negative offsets come through as negative values.
                pTimeStructure.timeZone = BitConverter.ToInt16(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 2;
            }
            if (EmptyingDataDeserialization_TimeStructure_isReserved1Valid(ref pTimeStructure))
            {
                pTimeStructure.reserved1 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_TimeStructure_isReserved2Valid(ref pTimeStructure))
            {
                pTimeStructure.reserved2 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }

            // Time-structure flags must stay below 0x400.
            if (pTimeStructure.validMemberFlags >= EmptyingDataDeserialization_TimeStructure_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSTIMESTRUCTURE;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization_TransponderInfo
        */
        private static uint TransponderInfo_deserialize(ref EmptyingDataDeserialization_TransponderInfo pTransponderInfo, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pTransponderInfo == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            int pByteStreamIterator = pIndex;
            pTransponderInfo.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            // Layout: one length byte, then exactly that many identifier bytes. A length of 0 is
            // accepted and reads nothing.
            if (EmptyingDataDeserialization_TransponderInfo_isIdentifierValid(ref pTransponderInfo))
            {
                pTransponderInfo.identifierLen = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
                // A length above the 16-byte buffer fails with ERROR_MEMORYHEAPTOSMALL (5510)
                // before any byte is copied. Bytes beyond the length keep their cleared value of
                // 0.
                if (pTransponderInfo.identifierLen > pTransponderInfo.identifier.Length)
                {
                    ret = EMPTYINGDATADESERIALIZATION_ERROR_MEMORYHEAPTOSMALL;
                    return ret;
                }
                for (uint identifierIterator = 0; identifierIterator < pTransponderInfo.identifierLen; identifierIterator++)
                {
                    pTransponderInfo.identifier[identifierIterator] = pByteStream[pByteStreamIterator];
                    pByteStreamIterator += 1;
                }
            }
            if (EmptyingDataDeserialization_TransponderInfo_isChecksumValid(ref pTransponderInfo))
            {
                pTransponderInfo.checksum = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 2;
            }
            if (EmptyingDataDeserialization_TransponderInfo_isTypeValid(ref pTransponderInfo))
            {
                pTransponderInfo.type = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_TransponderInfo_isClassificationValid(ref pTransponderInfo))
            {
                pTransponderInfo.classification = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_TransponderInfo_isReserved1Valid(ref pTransponderInfo))
            {
                pTransponderInfo.reserved1 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_TransponderInfo_isReserved2Valid(ref pTransponderInfo))
            {
                pTransponderInfo.reserved2 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }

            // Transponder flags must stay below 0x80.
            if (pTransponderInfo.validMemberFlags >= EmptyingDataDeserialization_TransponderInfo_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSTRANSPONDERINFO;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization_WeightValue
        */
        private static uint WeightValue_deserialize(ref EmptyingDataDeserialization_WeightValue pWeightValue, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pWeightValue == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            int pByteStreamIterator = pIndex;
            pWeightValue.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            if (EmptyingDataDeserialization_WeightValue_isValueValid(ref pWeightValue))
            {
                // The weight value is signed; the sample data in the class notes shows -620.
                pWeightValue.value = BitConverter.ToInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_WeightValue_isDecimalsValid(ref pWeightValue))
            {
                pWeightValue.decimals = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_WeightValue_isUnitValid(ref pWeightValue))
            {
                pWeightValue.unit = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_WeightValue_isReserved1Valid(ref pWeightValue))
            {
                pWeightValue.reserved1 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_WeightValue_isReserved2Valid(ref pWeightValue))
            {
                pWeightValue.reserved2 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }

            // Weight-value flags must stay below 0x20.
            if (pWeightValue.validMemberFlags >= EmptyingDataDeserialization_WeightValue_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSWEIGHTVALUE;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization_WeighingInfo
        */
        private static uint WeighingInfo_deserialize(ref EmptyingDataDeserialization_WeighingInfo pWeighingInfo, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pWeighingInfo == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            int pByteStreamIterator = pIndex;
            pWeighingInfo.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            if (EmptyingDataDeserialization_WeighingInfo_isVehicleRegistrationPlateValid(ref pWeighingInfo))
            {
                pWeighingInfo.vehicleRegistrationPlateLen = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
                // The plate length may be 0..16; a larger value fails with
                // ERROR_MEMORYHEAPTOSMALL.
                if (pWeighingInfo.vehicleRegistrationPlateLen > pWeighingInfo.vehicleRegistrationPlate.Length)
                {
                    ret = EMPTYINGDATADESERIALIZATION_ERROR_MEMORYHEAPTOSMALL;
                    return ret;
                }
                for (uint vehicleRegistrationPlateIterator = 0; vehicleRegistrationPlateIterator < pWeighingInfo.vehicleRegistrationPlateLen; vehicleRegistrationPlateIterator++)
                {
                    pWeighingInfo.vehicleRegistrationPlate[vehicleRegistrationPlateIterator] = pByteStream[pByteStreamIterator];
                    pByteStreamIterator += 1;
                }
            }
            if (EmptyingDataDeserialization_WeighingInfo_isSubsidaryIdValid(ref pWeighingInfo))
            {
                pWeighingInfo.subsidaryId = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 2;
            }
            // Brutto, netto and tara are nested sections, each with its own flag word, read in
            // this fixed order. A failure in any of them aborts the whole weighing-info decode
            // with that section's code.
            if (EmptyingDataDeserialization_WeighingInfo_isBruttoValid(ref pWeighingInfo))
            {
                ret = WeightValue_deserialize(ref pWeighingInfo.brutto, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_WeighingInfo_isNettoValid(ref pWeighingInfo))
            {
                ret = WeightValue_deserialize(ref pWeighingInfo.netto, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_WeighingInfo_isTaraValid(ref pWeighingInfo))
            {
                ret = WeightValue_deserialize(ref pWeighingInfo.tara, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_WeighingInfo_isStatusValid(ref pWeighingInfo))
            {
                pWeighingInfo.status = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            // The nested time structure carries its own flags and length. Its failure code is
            // returned unchanged, so the caller sees the time-structure error, not a weighing-info
            // error.
            if (EmptyingDataDeserialization_WeighingInfo_isTimeStructureValid(ref pWeighingInfo))
            {
                ret = TimeStructure_deserialize(ref pWeighingInfo.timeStructure, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_WeighingInfo_isIdValid(ref pWeighingInfo))
            {
                pWeighingInfo.id = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_WeighingInfo_isErrorCodeValid(ref pWeighingInfo))
            {
                pWeighingInfo.errorCode = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_WeighingInfo_isScaleNumberValid(ref pWeighingInfo))
            {
                pWeighingInfo.scaleNumber = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_WeighingInfo_isReserved1Valid(ref pWeighingInfo))
            {
                pWeighingInfo.reserved1 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_WeighingInfo_isReserved2Valid(ref pWeighingInfo))
            {
                pWeighingInfo.reserved2 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }

            // Weighing-info flags must stay below 0x2000.
            if (pWeighingInfo.validMemberFlags >= EmptyingDataDeserialization_WeighingInfo_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSWEIGHINGINFO;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization_KeyValue
        */
        private static uint KeyValue_deserialize(ref EmptyingDataDeserialization_KeyValue pKeyValue, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pKeyValue == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            int pByteStreamIterator = pIndex;
            pKeyValue.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            if (EmptyingDataDeserialization_KeyValue_isKey16BitValid(ref pKeyValue))
            {
                pKeyValue.key16Bit = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 2;
            }
            if (EmptyingDataDeserialization_KeyValue_isValue16BitValid(ref pKeyValue))
            {
                pKeyValue.value16Bit = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 2;
            }

            // Key/value flags must stay below 0x04, so only the key and value bits may be set.
            if (pKeyValue.validMemberFlags >= EmptyingDataDeserialization_KeyValue_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSKEYVALUE;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization_AdditionalInfo
        */
        private static uint AdditionalInfo_deserialize(ref EmptyingDataDeserialization_AdditionalInfo pAdditionalInfo, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pAdditionalInfo == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            int pByteStreamIterator = pIndex;
            pAdditionalInfo.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            if (EmptyingDataDeserialization_AdditionalInfo_isKeyValueListValid(ref pAdditionalInfo))
            {
                pAdditionalInfo.keyValueListLen = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
                // At most 16 entries are allowed; a larger count fails before any entry is read.
                // Entries past the count keep the empty objects made by clear.
                if (pAdditionalInfo.keyValueListLen > pAdditionalInfo.keyValueList.Length)
                {
                    ret = EMPTYINGDATADESERIALIZATION_ERROR_MEMORYHEAPTOSMALL;
                    return ret;
                }
                // Each entry is a KeyValue section with its own flag word, so entries can differ
                // in size: 2, 4 or 6 bytes.
                for (uint keyValueListIterator = 0; keyValueListIterator < pAdditionalInfo.keyValueListLen; keyValueListIterator++)
                {
                    ret = KeyValue_deserialize(ref pAdditionalInfo.keyValueList[keyValueListIterator], pByteStream, ref pByteStreamIterator);
                    if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
                }
            }
            if (EmptyingDataDeserialization_AdditionalInfo_isReserved1Valid(ref pAdditionalInfo))
            {
                pAdditionalInfo.reserved1 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_AdditionalInfo_isReserved2Valid(ref pAdditionalInfo))
            {
                pAdditionalInfo.reserved2 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }

            // The key/value flag counts 0x03 as one member, so valid values are 0x00..0x0F.
            if (pAdditionalInfo.validMemberFlags >= EmptyingDataDeserialization_AdditionalInfo_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSADDITIONALINFO;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization_WayPoint
        */
        private static uint WayPoint_deserialize(ref EmptyingDataDeserialization_WayPoint pWayPoint, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pWayPoint == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            int pByteStreamIterator = pIndex;
            pWayPoint.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            // The waypoint time comes first when flagged and has its own variable length, so the
            // later float offsets depend on it.
            if (EmptyingDataDeserialization_WayPoint_isTimeStructureValid(ref pWayPoint))
            {
                ret = TimeStructure_deserialize(ref pWayPoint.timeStructure, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_WayPoint_isLatitudeValid(ref pWayPoint))
            {
                // Floats are read as 4-byte IEEE singles in host byte order.
                pWayPoint.latitude = BitConverter.ToSingle(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_WayPoint_isLongitudeValid(ref pWayPoint))
            {
                pWayPoint.longitude = BitConverter.ToSingle(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_WayPoint_isHeadingValid(ref pWayPoint))
            {
                pWayPoint.heading = BitConverter.ToSingle(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_WayPoint_isSpeedValid(ref pWayPoint))
            {
                pWayPoint.speed = BitConverter.ToSingle(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_WayPoint_isQualityValid(ref pWayPoint))
            {
                pWayPoint.quality = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_WayPoint_isSatCountValid(ref pWayPoint))
            {
                pWayPoint.satCount = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_WayPoint_isHeightValid(ref pWayPoint))
            {
                pWayPoint.height = BitConverter.ToSingle(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_WayPoint_isReserved1Valid(ref pWayPoint))
            {
                pWayPoint.reserved1 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_WayPoint_isReserved2Valid(ref pWayPoint))
            {
                pWayPoint.reserved2 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }

            // Waypoint flags must stay below 0x400.
            if (pWayPoint.validMemberFlags >= EmptyingDataDeserialization_WayPoint_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSWAYPOINT;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization_SpecialInfo
        */
        private static uint SpecialInfo_deserialize(ref EmptyingDataDeserialization_SpecialInfo pSpecialInfo, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pSpecialInfo == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            int pByteStreamIterator = pIndex;
            pSpecialInfo.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            if (EmptyingDataDeserialization_SpecialInfo_isTicksSinceStartValid(ref pSpecialInfo))
            {
                pSpecialInfo.ticksSinceStart = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_SpecialInfo_isCompartmentValid(ref pSpecialInfo))
            {
                pSpecialInfo.compartment = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_SpecialInfo_isDirectionValid(ref pSpecialInfo))
            {
                pSpecialInfo.direction = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_SpecialInfo_isReserved1Valid(ref pSpecialInfo))
            {
                pSpecialInfo.reserved1 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_SpecialInfo_isReserved2Valid(ref pSpecialInfo))
            {
                pSpecialInfo.reserved2 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }

            // Special-info flags must stay below 0x20.
            if (pSpecialInfo.validMemberFlags >= EmptyingDataDeserialization_SpecialInfo_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSSPECIALINFO;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization_UserInput
        */
        private static uint UserInput_deserialize(ref EmptyingDataDeserialization_UserInput pUserInput, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pUserInput == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            int pByteStreamIterator = pIndex;
            pUserInput.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            if (EmptyingDataDeserialization_UserInput_isString1Valid(ref pUserInput))
            {
                pUserInput.string1Len = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
                // A string length of 0..16 is allowed; a larger value fails with
                // ERROR_MEMORYHEAPTOSMALL.
                if (pUserInput.string1Len > pUserInput.string1.Length)
                {
                    ret = EMPTYINGDATADESERIALIZATION_ERROR_MEMORYHEAPTOSMALL;
                    return ret;
                }
                for (uint ustringIterator = 0; ustringIterator < pUserInput.string1Len; ustringIterator++)
                {
                    // Each byte becomes the char with the same code (0..255). No text encoding is
                    // applied.
                    pUserInput.string1[ustringIterator] = Convert.ToChar(pByteStream[pByteStreamIterator]);
                    pByteStreamIterator += 1;
                }
            }
            if (EmptyingDataDeserialization_UserInput_isString2Valid(ref pUserInput))
            {
                pUserInput.string2Len = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
                if (pUserInput.string2Len > pUserInput.string2.Length)
                {
                    ret = EMPTYINGDATADESERIALIZATION_ERROR_MEMORYHEAPTOSMALL;
                    return ret;
                }
                for (uint ustring2Iterator = 0; ustring2Iterator < pUserInput.string2Len; ustring2Iterator++)
                {
                    pUserInput.string2[ustring2Iterator] = Convert.ToChar(pByteStream[pByteStreamIterator]);
                    pByteStreamIterator += 1;
                }
            }
            if (EmptyingDataDeserialization_UserInput_isString3Valid(ref pUserInput))
            {
                pUserInput.string3Len = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
                if (pUserInput.string3Len > pUserInput.string3.Length)
                {
                    ret = EMPTYINGDATADESERIALIZATION_ERROR_MEMORYHEAPTOSMALL;
                    return ret;
                }
                for (uint ustring3Iterator = 0; ustring3Iterator < pUserInput.string3Len; ustring3Iterator++)
                {
                    pUserInput.string3[ustring3Iterator] = Convert.ToChar(pByteStream[pByteStreamIterator]);
                    pByteStreamIterator += 1;
                }
            }
            if (EmptyingDataDeserialization_UserInput_isMenuIdValid(ref pUserInput))
            {
                pUserInput.menuId = pByteStream[pByteStreamIterator];
                pByteStreamIterator += 1;
            }
            if (EmptyingDataDeserialization_UserInput_isReserved1Valid(ref pUserInput))
            {
                pUserInput.reserved1 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }
            if (EmptyingDataDeserialization_UserInput_isReserved2Valid(ref pUserInput))
            {
                pUserInput.reserved2 = BitConverter.ToUInt32(pByteStream, pByteStreamIterator);
                pByteStreamIterator += 4;
            }

            // User-input flags must stay below 0x200.
            if (pUserInput.validMemberFlags >= EmptyingDataDeserialization_UserInput_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSUSERINPUT;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization_EventData
        */
        private static uint EventData_deserialize(ref EmptyingDataDeserialization_EventData pEventData, byte[] pByteStream, ref int pIndex)
        {
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pEventData == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }


            int pByteStreamIterator = pIndex;
            pEventData.validMemberFlags = BitConverter.ToUInt16(pByteStream, pByteStreamIterator);
            pByteStreamIterator += 2;


            // Sections are read in a fixed order: checksum, auto-increment, device number, time,
            // transponder, weighing, additional, waypoint, special, user input. Each is present
            // only if its bit in the event flag word is set, and a section failure returns that
            // section's own error code.
            if (EmptyingDataDeserialization_EventData_isChecksumValid(ref pEventData))
            {
                ret = Checksum_deserialize(ref pEventData.checksum, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_EventData_isAutoIncrementValid(ref pEventData))
            {
                ret = AutoIncrement_deserialize(ref pEventData.autoIncrement, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_EventData_isDeviceNumberValid(ref pEventData))
            {
                ret = DeviceNumber_deserialize(ref pEventData.deviceNumber, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_EventData_isTimeStructureValid(ref pEventData))
            {
                ret = TimeStructure_deserialize(ref pEventData.timeStructure, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_EventData_isTransponderInfoValid(ref pEventData))
            {
                ret = TransponderInfo_deserialize(ref pEventData.transponderInfo, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_EventData_isWeighingInfoValid(ref pEventData))
            {
                ret = WeighingInfo_deserialize(ref pEventData.weighingInfo, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_EventData_isAdditionalInfoValid(ref pEventData))
            {
                ret = AdditionalInfo_deserialize(ref pEventData.additionalInfo, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_EventData_isWayPointValid(ref pEventData))
            {
                ret = WayPoint_deserialize(ref pEventData.wayPoint, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_EventData_isSpecialInfoValid(ref pEventData))
            {
                ret = SpecialInfo_deserialize(ref pEventData.specialInfo, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            if (EmptyingDataDeserialization_EventData_isUserInputValid(ref pEventData))
            {
                ret = UserInput_deserialize(ref pEventData.userInput, pByteStream, ref pByteStreamIterator);
                if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS) return ret;
            }
            // Event flags must stay below 0x400, so only the ten section bits may be set.
            if (pEventData.validMemberFlags >= EmptyingDataDeserialization_EventData_unsupportedFlag)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_INVALIDMEMBERFLAGSEVENTDATA;
                return ret;
            }

            pIndex = pByteStreamIterator;

            ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;

            return ret;
        }



        /** @ingroup EmptyingDataDeserialization
        */
        public static uint EmptyingDataDeserialization_load(ref EmptyingDataDeserialization pEmptyingDataDeserialization, byte[] pByteStream, uint byteStreamLen)
        {
            // Every public path returns either CODE_SUCCESS (0) or an error code of 5500+n;
            // CODE_FAILURE is only the starting value.
            uint ret = EMPTYINGDATADESERIALIZATION_CODE_FAILURE;

            if (pEmptyingDataDeserialization == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT1;
                return ret;
            }
            if (pByteStream == null)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT2;
                return ret;
            }
            // Frames longer than 512 bytes are refused with ERROR_ARGUMENT3 (5503). This cap also
            // keeps the Fletcher sums well inside their integer ranges.
            if (byteStreamLen > 512)
            {
                ret = EMPTYINGDATADESERIALIZATION_ERROR_ARGUMENT3;
                return ret;
            }
            // The frame is rejected as a whole before decoding, so no section decoder runs on a
            // frame with a bad envelope or checksum.
            ret = Check(pByteStream, byteStreamLen, (byte)0xED);
            if (ret != EMPTYINGDATADESERIALIZATION_CODE_SUCCESS)
            {
                return ret;
            }
        

            // The index tracks the absolute offset in the frame and starts at the start marker.
            int byteStreamIterator = 0;

            //START_OF_MESSAGE
            byteStreamIterator++;
            //VERSION
            pEmptyingDataDeserialization.version = pByteStream[byteStreamIterator];
            byteStreamIterator++;
            //LENGTH
            byteStreamIterator += 2;

            // Decoding starts at offset 4, right after start marker, version and length. The byte
            // index is advanced through every section and is then used for the trailer positions.
            try
            {
                ret = EventData_deserialize(ref pEmptyingDataDeserialization.eventData, pByteStream, ref byteStreamIterator);
            }
            catch (ArgumentException)
            {
                return EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGLENGTH;
            }
            catch (IndexOutOfRangeException)
            {
                return EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGLENGTH;
            }
            if (ret == EMPTYINGDATADESERIALIZATION_CODE_SUCCESS && byteStreamIterator + 4 > byteStreamLen)
            {
                return EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGLENGTH;
            }
            if (ret == EMPTYINGDATADESERIALIZATION_CODE_SUCCESS)
            {
                //CHECKSUM
                byteStreamIterator += 2;
                //INFO
                pEmptyingDataDeserialization.info = pByteStream[byteStreamIterator];
                byteStreamIterator++;
                //END_OF_MESSAGE
                byteStreamIterator++;
                // The walk through the flagged sections must end exactly on the declared length.
                // If it does not, the state is not set to LOADED and the frame is refused for its
                // length.
                if (byteStreamIterator == byteStreamLen)
                {
                    ret = EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;
                    pEmptyingDataDeserialization.state = EmptyingDataDeserializationState.EMPTYINGDATADESERIALIZATIONSTATE_LOADED;
                }
                else
                {
                    ret = EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGLENGTH;
                }
            }

            return ret;
        }

        /** @ingroup EmptyingDataDeserialization
        */
        public static uint EmptyingDataDeserialization_close(ref EmptyingDataDeserialization pEmptyingDataDeserialization)

        {
            // This only marks the state. Decoded data is left in place until the next open clears
            // it.
            pEmptyingDataDeserialization.state = EmptyingDataDeserializationState.EMPTYINGDATADESERIALIZATIONSTATE_CLOSED;
            return EMPTYINGDATADESERIALIZATION_CODE_SUCCESS;
        }
    }
}
