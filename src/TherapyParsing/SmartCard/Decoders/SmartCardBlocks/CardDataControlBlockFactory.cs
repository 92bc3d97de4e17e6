/*
 * Decodes a card data control block from a raw smart card image into a versioned object. Create
 * reads the version byte at the block start and hands version 0 to CreateVersion0; any other
 * version yields a bare CardDataControlBlock holding only that number. The version 0 layout holds
 * two copies of the control data. Copy one is used when both its checksum and its valid flag check
 * out; otherwise copy two is read as found.
 */
using System;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyDataContainers.DataParsing.Interfaces;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using CalveLin.TherapyDataContainers.Exception;

namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardBlocks
{
    public class CardDataControlBlockFactory : IDeviceDataFormatFactoryFromSmartCard
    {
        #region Constructors

        public CardDataControlBlockFactory()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Nothing here checks bounds or catches errors, so a start offset past the end of data
        /// throws IndexOutOfRangeException to the caller.
        /// </summary>
        public IDeviceDataFormat Create(byte[] data, uint CDCBStart, uint CDCBEnd)
        {
            IDeviceDataFormat ddf = null;

            byte version = data[CDCBStart];
            switch (version)
            {
                case 0:
                    ddf = CreateVersion0(data, CDCBStart);
                    break;
                default:
                    // Unknown version, just create a simple piece of data to hold the version number and report it as such
                    ddf = new CardDataControlBlock(version);
                    break;
            }

            return ddf;
        }

        public void Convert(PatientTherapyDeviceData ptd, IDeviceDataFormat ddf)
        { }

        #endregion



        static CardDataControlBlock CreateVersion0(byte[] data, uint CDCBStart)
        {
            CardDataControlBlockV0 cdcb = new CardDataControlBlockV0(CDCBStart);

            cdcb.CDBVersion = data[cdcb.CDBVersionOffset];
            // Byte addition wraps modulo 256, so 0xF0 and 0x20 give 0x10.
            cdcb.ComputedVersionChecksum = (byte)(data[CDCBStart] + data[CDCBStart + 1]);
            cdcb.RecordedVersionChecksum = data[cdcb.RecordedVersionChecksumOffset];

            // Sums every byte from the first valid flag up to, but not including, the first
            // recorded checksum; the byte accumulator wraps the same way.
            byte accum = 0;
            for (uint i = cdcb.ValidFlagOneOffset; i < cdcb.RecordedChecksumOneOffset; i++)
            {
                accum += data[i];
            }

            // Copy one is taken only when its sum matches and its flag is exactly 1; both checksum
            // fields can then be set to accum because they are known to be equal.
            if(accum == data[cdcb.RecordedChecksumOneOffset] && (data[cdcb.ValidFlagOneOffset] == 1))
            {
                cdcb.ValidFlag = 1;
                // Pointers are big-endian, high byte first: bytes 0x01, 0x2C give 300.
                cdcb.BeginData = ((uint)data[cdcb.HeadPtrOneOffset] << 8) + data[cdcb.HeadPtrOneOffset + 1];
                cdcb.EndData = ((uint)data[cdcb.TailPtrOneOffset] << 8) + data[cdcb.TailPtrOneOffset + 1];
                cdcb.ComputedControlBlockChecksum = accum;
                cdcb.RecordedControlBlockChecksum = accum;
            }
            else
            {
                // Copy two is read without a check; its computed and recorded sums are stored
                // separately so a consumer can compare them.
                accum = 0;
                for (uint i = cdcb.ValidFlagTwoOffset; i < cdcb.RecordedChecksumTwoOffset; i++)
                {
                    accum += data[i];
                }
                cdcb.ComputedControlBlockChecksum = accum;

                cdcb.ValidFlag = data[cdcb.ValidFlagTwoOffset];
                cdcb.BeginData = ((uint)data[cdcb.HeadPtrTwoOffset] << 8) + data[cdcb.HeadPtrTwoOffset + 1];
                cdcb.EndData = ((uint)data[cdcb.TailPtrTwoOffset] << 8) + data[cdcb.TailPtrTwoOffset + 1];
                cdcb.RecordedControlBlockChecksum = data[cdcb.RecordedChecksumTwoOffset];
            }

            return cdcb;

        }
    }
}
