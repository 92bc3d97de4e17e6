/*
 * Decodes the card information block, which holds a checksum and the start and end addresses of
 * the other card blocks. Create reads the version from the fourth byte of the block. Version 0
 * goes through CreateVersion0 for a full parse, and any other version is wrapped in a bare
 * CardInformationBlock. Any exception raised while decoding is swallowed, and the caller receives
 * null instead.
 */
using System;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.DataParsing.Interfaces;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;

namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardBlocks
{
    public class CardInformationBlockFactory : IDeviceDataFormatFactoryFromSmartCard
    {
        #region Constructors

        public CardInformationBlockFactory()
        {
        }

        #endregion

        #region Public Methods

        public IDeviceDataFormat Create(byte[] data, uint CIBlockStart, uint CIBlockEnd)
        {
            CardInformationBlock cib = null;
            

            // Indexing a short array throws; the empty catch below turns that, or any failure
            // inside CreateVersion0, into a null result, never a partly filled block.
            try
            {

                // The version sits three bytes past the block start, unlike the other two
                // factories here, which read it at the start itself.
                byte version = data[CIBlockStart + 3];

                switch (version)
                {
                    case 0:
                        cib = CreateVersion0(data, CIBlockStart);
                        break;
                    default:
                        // Unknown version, just create a simple piece of data to hold the version number and report it as such
                        cib = new CardInformationBlock(data[CIBlockStart + 3]);
                        break;
                }
            }
            catch (Exception)
            {
            }
            

            return cib;
        }

        public void Convert(PatientTherapyDeviceData ptd, IDeviceDataFormat ddf)
        { }

        #endregion

        static CardInformationBlock CreateVersion0(byte[] data, uint CIBlockStart)
        {
            CardInformationBlockV0 cib = new CardInformationBlockV0(CIBlockStart);

            // The checksum is the wrapping byte sum of every byte from the block start up to, but
            // not including, the recorded checksum byte; the two values are stored but not
            // compared here.
            byte accum = 0;
            for (uint i = CIBlockStart; i < cib.TargetChecksumOffset; i++)
            {
                accum += data[i];
            }
            cib.ComputedChecksum = accum;
            cib.RecordedChecksum = data[cib.TargetChecksumOffset];
            
            // Each address is a big-endian 16-bit value, the high byte shifted by 8 plus the low
            // byte, so 0x02, 0x10 gives 528.
            cib.StartAddrUIDB = (uint)data[cib.StartUIDBOffset] << 8;
            cib.StartAddrUIDB += (uint)data[cib.StartUIDBOffset+1] << 0;

            cib.EndAddrUIDB = (uint)data[cib.EndUIDBOffset] << 8;
            cib.EndAddrUIDB += (uint)data[cib.EndUIDBOffset + 1] << 0;

            cib.StartAddrCPB = (uint)data[cib.StartCPBOffset] << 8;
            cib.StartAddrCPB += (uint)data[cib.StartCPBOffset + 1] << 0;

            cib.EndAddrCPB = (uint)data[cib.EndCPBOffset] << 8;
            cib.EndAddrCPB += (uint)data[cib.EndCPBOffset + 1] << 0;

            cib.StartAddrCDCB = (uint)data[cib.StartCDCBOffset] << 8;
            cib.StartAddrCDCB += (uint)data[cib.StartCDCBOffset + 1] << 0;

            cib.EndAddrCDCB = (uint)data[cib.EndCDCBOffset] << 8;
            cib.EndAddrCDCB += (uint)data[cib.EndCDCBOffset + 1] << 0;

            cib.StartAddrCDB = (uint)data[cib.StartCDBOffset] << 8;
            cib.StartAddrCDB += (uint)data[cib.StartCDBOffset + 1] << 0;

            cib.EndAddrCDB = (uint)data[cib.EndCDBOffset] << 8;
            cib.EndAddrCDB += (uint)data[cib.EndCDBOffset + 1] << 0;

            return cib;
        }
    }
}
