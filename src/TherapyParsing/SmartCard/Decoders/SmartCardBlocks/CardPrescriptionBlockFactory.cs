/*
 * Decodes the prescription block of a smart card image into a list of device settings. Create
 * reads the version byte at the block start and sends version 0 through CreateVersion0. That
 * method sums the block for a checksum, copies the header bytes and then lets ParseRxData pick a
 * layout by prescription type. Each layout parser walks forward from the block's data offset,
 * reading big-endian words scaled by ten and single raw bytes, and appends one DeviceSetting per
 * field in card order. An unknown version gives a bare block holding the version, and an unknown
 * type adds no settings.
 */
using System;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.DataParsing.Interfaces;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using CalveLin.TherapyDataContainers;

namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardBlocks
{
    public class CardPrescriptionBlockFactory : IDeviceDataFormatFactoryFromSmartCard
    {
        //These constants are defined in the requirements section "Prescription Block in SC Raw Data"
        private const int PRESSURE_SCALE = 10;
        /// <summary>
        /// Both scales are tenths: a pressure word of 100 becomes 10.0, and an inspiratory time
        /// byte of 15 becomes 1.5.
        /// </summary>
        private const int INSPIRATORY_TIME_SCALE = 10;

        #region Constructors

        public CardPrescriptionBlockFactory()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Neither this method nor the parsers check bounds, so a block that runs past the end of
        /// data throws IndexOutOfRangeException to the caller rather than returning null.
        /// </summary>
        public IDeviceDataFormat Create(byte[] data, uint CPBStart, uint CPBEnd)
        {
            IDeviceDataFormat ddf = null;

            byte version = data[CPBStart];
            // Version 0 is the only layout decoded; for any other version none of the checksum or
            // setting parsing below runs.
            switch (version)
            {
                case 0:
                    ddf = CreateVersion0(data, CPBStart);
                    break;
                default:
                    // Unknown version, just create a simple piece of data to hold the version number and report it as such
                    ddf = new CardPrescriptionBlock(version);
                    break;
            }

            return ddf;
        }

        public void Convert(PatientTherapyDeviceData ptd, IDeviceDataFormat ddf)
        { }

        #endregion


        static CardPrescriptionBlock CreateVersion0(byte[] data, uint CPBStart)
        {
            // The V0 object is built from the block start and supplies every offset read below,
            // including DataOffset, which the layout parsers use.
            CardPrescriptionBlockV0 cpb = new CardPrescriptionBlockV0(CPBStart);

            // Wrapping byte sum over the block up to, but not including, the recorded checksum
            // byte; a mismatch does not stop parsing and only shows as differing Computed and
            // Recorded values.
            byte accum = 0;
            for (uint i = CPBStart; i < cpb.RecordedChecksumOffset; i++)
            {
                accum += data[i];
            }
            cpb.ComputedChecksum = accum;
            cpb.RecordedChecksum = data[cpb.RecordedChecksumOffset];

            // PrescrType must be read before ParseRxData, which takes it as its layout selector.
            cpb.PrescrType = data[cpb.PrescriptionTypeOffset];
            // These header bytes are copied raw whatever the checksum result.
            cpb.FormatCode = data[cpb.FormatCodeOffset];
            cpb.ErasePermission = data[cpb.ErasePermissionOffset];
            cpb.ReadyForUse = data[cpb.ReadyForUseOffset];

            ParseRxData(data, cpb.PrescrType, cpb);

            return cpb;
        }

        

        /// <summary>
        /// Several types share a layout and a parser, for example 2, 3 and 4, or 7, 8, 16 and 17.
        /// Type 5 and any value above 23 fall to default and leave the block's settings as they
        /// are.
        /// </summary>
        static void ParseRxData(byte[] data, byte prescrType, CardPrescriptionBlockV0 cpb)
        {
            switch (prescrType)
            {
                case 0:
                    ParseRxDataType0(data, cpb);
                    break;
                case 1:
                    ParseRxDataType1(data, cpb);
                    break;
                case 2:
                case 3:
                case 4:
                    ParseRxDataType2Type3Type4(data, cpb);
                    break;
                case 6:
                    ParseRxDataType6(data, cpb);
                    break;
                case 7:
                case 8:
                case 16:
                case 17:
                    ParseRxDataType7Type8Type16Type17(data, cpb);
                    break;
                case 9:
                case 11:
                    ParseRxDataType9Type11(data, cpb);
                    break;
                case 10:
                    ParseRxDataType10(data, cpb);
                    break;
                case 12:
                    ParseRxDataType12(data, cpb);
                    break;
                case 13:
                    ParseRxDataType13(data, cpb);
                    break;
                case 14:
                    ParseRxDataType14(data, cpb);
                    break;
                case 15:
                    ParseRxDataType15(data, cpb);
                    break;
                case 18:
                    ParseRxDataType18(data, cpb);
                    break;
                case 19:
                case 20:
                case 21:
                    ParseRxDataType19Type20Type21(data, cpb);
                    break;
                case 22:
                    ParseRxDataType22(data, cpb);
                    break;
                case 23:
                    ParseRxDataType23(data, cpb);
                    break;
                default:
                    // not supported so don't change the rx
                    break;
            }
        }

        /// <summary>
        /// Layout, 6 bytes: EPAP word, then EPRLevel, EPRType, IPRLevel and RampEnabled as raw
        /// bytes. Example: bytes 0x00, 0x5A give EPAP 9.0.
        /// </summary>
        static void ParseRxDataType0(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            // Every parser starts at cpb.DataOffset and moves offset by 2 after each word and by 1
            // after each byte, so adding or removing a field shifts every field after it.
            uint offset = cpb.DataOffset;

            float EPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPAP, EPAPValue));

            // Single-byte settings are stored unscaled, and offset++ moves past each one so the
            // next read lands on the following byte.
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRType, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.RampEnabled, data[offset++]));
        }

        /// <summary>
        /// Layout, 6 bytes: MinIPAP and MinEPAP words in tenths, then IPRLevel and RampEnabled
        /// bytes; type 10 uses the same layout.
        /// </summary>
        static void ParseRxDataType1(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float IPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinIPAP, IPAPValue));

            float minEPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinEPAP, minEPAPValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.RampEnabled, data[offset++]));
        }

        /// <summary>
        /// Layout, 8 bytes: MaxIPAP and MaxEPAP words, then EPRLevel, EPRType, IPRLevel and
        /// RampEnabled bytes. Bytes 0x00, 0xC8 give 20.0.
        /// </summary>
        static void ParseRxDataType2Type3Type4(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float maxIPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxIPAP, maxIPAPValue));

            float maxEPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxEPAP, maxEPAPValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRType, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.RampEnabled, data[offset++]));
        }

        /// <summary>
        /// Same 6-byte layout and settings as type 0.
        /// </summary>
        static void ParseRxDataType6(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float EPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPAP, EPAPValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRType, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.RampEnabled, data[offset++]));
        }

        /// <summary>
        /// Layout, 10 bytes: two scaled words, an IPAPHighLimit byte, a MaxInspTime byte in tenths,
        /// then four raw bytes.
        /// </summary>
        static void ParseRxDataType7Type8Type16Type17(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float maxIPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxIPAP, maxIPAPValue));

            float maxEPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxEPAP, maxEPAPValue));

            // IPAPHighLimit is stored unscaled, unlike the words before it.
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPAPHighLimit, data[offset++]));

            // The time byte uses its own scale, so raw 30 becomes 3.0.
            float maxInhTimeValue = (float)parseFloatValue8(data, offset, INSPIRATORY_TIME_SCALE);
            offset++;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxInspTime, maxInhTimeValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRType, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.RampEnabled, data[offset++]));
        }

        /// <summary>
        /// Layout, 8 bytes: MaxIPAP2, MaxEPAP2 and MaxPS words, each in tenths, then IPRLevel and
        /// RampEnabled bytes.
        /// </summary>
        static void ParseRxDataType9Type11(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float maxIPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxIPAP2, maxIPAPValue));

            float maxEPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxEPAP2, maxEPAPValue));

            float maxPSValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxPS, maxPSValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.RampEnabled, data[offset++]));
        }

        /// <summary>
        /// Identical to type 1: 6 bytes with the same settings.
        /// </summary>
        static void ParseRxDataType10(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float IPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinIPAP, IPAPValue));

            float minEPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinEPAP, minEPAPValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.RampEnabled, data[offset++]));
        }

        /// <summary>
        /// Layout, 7 bytes: EPAP word, then five raw bytes from EPRType to MaxEIPresSupport; this
        /// layout has no EPRLevel, IPRLevel or RampEnabled byte.
        /// </summary>
        static void ParseRxDataType12(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float EPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPAP, EPAPValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRType, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IEFlowLimit, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EIApnTrigCrit, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EIApnDetSens, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxEIPresSupport, data[offset++]));
        }

        /// <summary>
        /// Layout, 9 bytes: MaxIPAP and MaxEPAP words, followed by the same five bytes as type 12.
        /// </summary>
        static void ParseRxDataType13(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float maxIPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxIPAP, maxIPAPValue));

            float maxEPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxEPAP, maxEPAPValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRType, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IEFlowLimit, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EIApnTrigCrit, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EIApnDetSens, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxEIPresSupport, data[offset++]));
        }

        /// <summary>
        /// Layout, 10 bytes: MinIPAP and MinEPAP words, the five type 12 bytes, then one more byte
        /// for MinEIPresSupport.
        /// </summary>
        static void ParseRxDataType14(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float IPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinIPAP, IPAPValue));

            float minEPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinEPAP, minEPAPValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRType, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IEFlowLimit, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EIApnTrigCrit, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EIApnDetSens, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxEIPresSupport, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinEIPresSupport, data[offset++]));
        }

        /// <summary>
        /// Layout, 11 bytes: the three words of types 9 and 11, then the five type 12 bytes.
        /// </summary>
        static void ParseRxDataType15(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float maxIPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxIPAP2, maxIPAPValue));

            float maxEPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxEPAP2, maxEPAPValue));

            float maxPSValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxPS, maxPSValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRType, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IEFlowLimit, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EIApnTrigCrit, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EIApnDetSens, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxEIPresSupport, data[offset++]));
        }

        /// <summary>
        /// Layout, 12 bytes: MaxEPAP2, MinIPAP2 and MaxPS words in tenths, a MinPS word, then
        /// EPRLevel, EPRType, IPRLevel and RampEnabled bytes.
        /// </summary>
        static void ParseRxDataType18(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float MaxEPAP2Value = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxEPAP2, MaxEPAP2Value));

            float MinIPAP2Value = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinIPAP2, MinIPAP2Value));

            float MaxPSValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxPS, MaxPSValue));

            // MinPS goes through parseIntValue16, so it is kept as the raw ushort: bytes 0x00,
            // 0x28 give 40, not 4.0.
            ushort minPSValue = parseIntValue16(data, offset);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinPS, minPSValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRType, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.RampEnabled, data[offset++]));
        }

        /// <summary>
        /// Layout, 14 bytes: the four type 18 words, then IPAPHighLimit, a MaxInspTime byte in
        /// tenths, and the four trailing bytes of type 18.
        /// </summary>
        static void ParseRxDataType19Type20Type21(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float MaxEPAP2Value = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxEPAP2, MaxEPAP2Value));

            float MinIPAP2Value = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinIPAP2, MinIPAP2Value));

            float MaxPSValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxPS, MaxPSValue));

            // Unscaled, as in type 18.
            ushort minPSValue = parseIntValue16(data, offset);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinPS, minPSValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPAPHighLimit, data[offset++]));

            float maxInhTimeValue = (float)parseFloatValue8(data, offset, INSPIRATORY_TIME_SCALE);
            offset++;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxInspTime, maxInhTimeValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRType, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.RampEnabled, data[offset++]));
        }

        /// <summary>
        /// Layout, 12 bytes: three scaled words, SmartStartLevel and IPAPHighLimit bytes, a
        /// MaxInspTime byte in tenths, then EPRLevel, EPRType and RampEnabled; there is no MinPS
        /// word and no IPRLevel byte.
        /// </summary>
        static void ParseRxDataType22(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float MaxEPAP2Value = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxEPAP2, MaxEPAP2Value));

            float MinIPAP2Value = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinIPAP2, MinIPAP2Value));

            float MaxPSValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxPS, MaxPSValue));

            // Both bytes are stored raw, in this order, before the time byte.
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.SmartStartLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPAPHighLimit, data[offset++]));

            float maxInhTimeValue = (float)parseFloatValue8(data, offset, INSPIRATORY_TIME_SCALE);
            offset++;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxInspTime, maxInhTimeValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRType, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.RampEnabled, data[offset++]));
        }

        /// <summary>
        /// Layout, 16 bytes: five big-endian words, each divided by PRESSURE_SCALE, then
        /// SmartStartLevel and IPAPHighLimit bytes, one time byte in tenths, and EPRLevel, EPRType
        /// and EIApnTrigCrit bytes.
        /// </summary>
        static void ParseRxDataType23(byte[] data, CardPrescriptionBlockV0 cpb)
        {
            uint offset = cpb.DataOffset;

            float minEPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MinEPAP, minEPAPValue));

            float IPAPValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxIPAP2, IPAPValue));

            // Both fixed backup words are also divided by PRESSURE_SCALE, so raw 150 becomes 15.0.
            float fixedBackupRRValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.FixedBackupRR, fixedBackupRRValue));

            float fixedBackupInspTimeValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.FixedBackupInspTime, fixedBackupInspTimeValue));

            // Settings are keyed by the DataElements name in each call, not by the local variable
            // name: this word is stored under MaxPS, and the time byte below under MaxInspTime.
            float biLevelTriggerValue = (float)parseFloatValue16(data, offset, PRESSURE_SCALE);
            offset += 2;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxPS, biLevelTriggerValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.SmartStartLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.IPAPHighLimit, data[offset++]));

            float minInhTimeValue = (float)parseFloatValue8(data, offset, INSPIRATORY_TIME_SCALE);
            offset++;
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.MaxInspTime, minInhTimeValue));

            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRLevel, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EPRType, data[offset++]));
            cpb.AddDeviceSetting(new DeviceSetting(DataElements.TD.EIApnTrigCrit, data[offset++]));
        }


        /// <summary>
        /// The byte is widened to float before dividing, so 15 / 10 gives 1.5 rather than an
        /// integer 1; at scale 10 results range from 0 to 25.5.
        /// </summary>
        static float parseFloatValue8(byte[] data, uint offset, int scale)
        {
            float value = data[offset];
            value /= scale;
            return value;
        }

        /// <summary>
        /// Reads a big-endian unsigned word and divides it in floating point. The shifted high byte
        /// plus the low byte peaks at 0xFFFF, so the ushort cannot overflow; at scale 10 the range
        /// is 0 to 6553.5.
        /// </summary>
        static float parseFloatValue16(byte[] data, uint offset, int scale)
        {
            ushort tmpValue = (ushort)(data[offset] << 8);
            tmpValue += data[offset+1];

            float value = tmpValue;
            value /= scale;
            return value;
        }

        /// <summary>
        /// Same big-endian word as parseFloatValue16, but returned raw with no scale applied.
        /// </summary>
        static ushort parseIntValue16(byte[] data, uint offset)
        {
            ushort value = (ushort)(data[offset] << 8);
            value += data[offset + 1];
            return value;
        }
    }
}
