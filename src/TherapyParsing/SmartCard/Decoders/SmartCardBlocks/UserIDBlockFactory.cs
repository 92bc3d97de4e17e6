namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardBlocks
{
    using System;
    using CalveLin.TherapyDataContainers;
    using CalveLin.TherapyDataContainers.PTD;
    using CalveLin.TherapyDataContainers.Exception;
    using CalveLin.TherapyDataContainers.DataParsing.Interfaces;
    using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;

    /// <summary>
    /// User ID block factory for Smart Card parser
    /// </summary>    
    public class UserIDBlockFactory : IDeviceDataFormatFactoryFromSmartCard, IDeviceDataFormatFactory
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public UserIDBlockFactory()
        {
        }

        #region Public Methods

        /// <summary>
        /// Create the user ID block from the array data and index.
        /// </summary>
        /// <param name="data">Array of the data from SmartCard.</param>
        /// <param name="UIDBlockStart">Array index of where to start to retrieve the data from.</param>
        /// <param name="UIDBlockEnd">Array index of the end of the block.</param>        
        /// <returns>Device data format of the user ID block.</returns>
        public IDeviceDataFormat Create(byte[] data, uint UIDBlockStart, uint UIDBlockEnd)
        {
            UserIDBlock idbV0 = null;

            // The first byte of the block is its version. Only version 2 is decoded field by
            // field; any other version keeps just the version number.
            byte version = data[UIDBlockStart];

            if (version == 2)
            {
                idbV0 = CreateV2(data, UIDBlockStart);
            }
            else
            {
                idbV0 = new UserIDBlock(data[UIDBlockStart]);
            }

            return idbV0;
        }

        /// <summary>
        /// Convert SmartCard user ID block object to PTD container data.
        /// </summary>
        /// <param name="ptd">Patient therapy device container to convert to.</param>
        /// <param name="ddf">Device data format of the user ID block.</param>
        public void Convert(PatientTherapyDeviceData ptd, IDeviceDataFormat ddf)
        {
            if (ddf is UserIDBlockV2)
            {
                ConvertV2(ptd, (UserIDBlockV2)ddf);
            }
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Create the user ID block version 2
        /// </summary>
        /// <param name="data">Byte array data</param>
        /// <param name="UIDBlockStart">Index to start of array</param>
        /// <returns>User ID block version 2.</returns>
        private static UserIDBlock CreateV2(byte[] data, uint UIDBlockStart)
        {
            // Field offsets are read from this object, which is given the block start.
            UserIDBlockV2 uidbV2 = new UserIDBlockV2(UIDBlockStart);
            byte checksum = 0;

            // The checksum is an 8-bit wrapping sum of every byte from the block start up to, but
            // not including, the recorded checksum byte. For example, bytes 200 and 100 sum to 44.
            for (uint byteLoop = UIDBlockStart; byteLoop < uidbV2.RecordedChecksumOffset; byteLoop++)
            {
                checksum += data[byteLoop];
            }

            // Both checksums are stored rather than compared, so a mismatch does not stop parsing
            // here.
            uidbV2.ComputedChecksum = checksum;
            uidbV2.RecordedChecksum = data[uidbV2.RecordedChecksumOffset];

            // Find null characters and trim to that point
            char[] nullChars = { (char)0x00 };

            // Each text field has a fixed width. Array.Copy widens each byte into one char, so
            // text is read one byte per character, and trailing zero padding is trimmed. A field
            // of all zeros becomes an empty string, and a field running past the end of data
            // throws.
            char[] personalID = new char[16];
            Array.Copy(data, uidbV2.PersonalIDOffset, personalID, 0, 16);
            uidbV2.PersonalID = new string(personalID).TrimEnd(nullChars);

            char[] patientFName = new char[25];
            Array.Copy(data, uidbV2.PatientFNameOffset, patientFName, 0, 25);
            uidbV2.PatientFName = new string(patientFName).TrimEnd(nullChars);

            char[] patientLName = new char[25];
            Array.Copy(data, uidbV2.PatientLNameOffset, patientLName, 0, 25);
            uidbV2.PatientLName = new string(patientLName).TrimEnd(nullChars);

            char[] serialNumber = new char[10];
            Array.Copy(data, uidbV2.SerialNumberOffset, serialNumber, 0, 10);
            uidbV2.SerialNumber = new string(serialNumber).TrimEnd(nullChars);

            char[] modelNumber = new char[10];
            Array.Copy(data, uidbV2.ModelNumberOffset, modelNumber, 0, 10);
            uidbV2.ModelNumber = new string(modelNumber).TrimEnd(nullChars);

            char[] textData = new char[32];
            Array.Copy(data, uidbV2.TextDataOffset, textData, 0, 32);
            uidbV2.TextData = new string(textData).TrimEnd(nullChars);

            return uidbV2;
        }

        /// <summary>
        /// Convert user ID block version 2 to PTD container.
        /// </summary>
        /// <param name="ptd">Patient therapy device container.</param>
        /// <param name="uidbV2">User ID block version 2.</param>
        private static void ConvertV2(PatientTherapyDeviceData ptd, UserIDBlockV2 uidbV2)
        {
            // ptd is changed in place. Serial and model numbers are overwritten from the card,
            // while firmware version and modem ID are reset to empty and null.
            PatientTherapyDeviceData smartCardBaseInfo = ptd;

            smartCardBaseInfo.SerialNumber = uidbV2.SerialNumber;
            smartCardBaseInfo.ModelNumber = uidbV2.ModelNumber;
            smartCardBaseInfo.DeviceFirmwareVersion = String.Empty;
            smartCardBaseInfo.ModemEncoreID = null;
        }

        #endregion
    }
}
