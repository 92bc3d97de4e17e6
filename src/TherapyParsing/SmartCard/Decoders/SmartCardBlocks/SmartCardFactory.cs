using Encore.Logger;

namespace CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardBlocks
{
    using System;

    using CalveLin.TherapyDataContainers;
    using CalveLin.TherapyDataContainers.PTD;
    using CalveLin.TherapyDataContainers.Exception;
    using CalveLin.TherapyDataContainers.DataParsing.Interfaces;
    using CalveLin.TherapyDataContainers.DataParsing.SmartCard;
    using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;

    /// <summary>
    /// Creates SmartCard device format factory parser. 
    /// </summary>
    public sealed class SmartCardFactory : IDeviceDataFormatFactory
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SmartCardFactory()
        {
        }

        #region Public Methods

        /// <summary>
        /// Create the IDeviceDataFormat object from the byte array data
        /// </summary>
        /// <param name="data">byte array read </param>
        /// <returns>the device data format object</returns>
        public static IDeviceDataFormat Create(byte[] data)
        {
            // Stays null only if CreateTypeZero returns null, which happens when a non-format
            // exception interrupts block parsing.
            IDeviceDataFormat ddf = null;

            /// This first case would only be true if the SmartCard was not authenticated.
            /// This is here to provide just enough data to allow the UI and therefore the operator the ability to authenticate
            /// Until we determine what is required by the SmartCard to restore communications we cannot exceed this
            if (data.Length <= 1)
            {
                // A card of zero or one byte cannot hold the two-byte ID, so it gets a base object
                // with ID 0. This gives the UI enough to offer authentication. A null array throws
                // at the length check instead.
                ddf = new SmartCardBase(0);
            }
            else
            {
                uint currentBlockStart = 0;
                // The card ID is the first two bytes, big-endian: bytes 0x01 and 0x02 give 0x0102.
                // The length check above guarantees both bytes exist.
                ushort info = (ushort)((data[currentBlockStart] << 8) + data[currentBlockStart + 1]);

                // Based on the SmartCard ID, create the right type of SmartCard
                if (info == SmartCardTypeZero.TypeZeroCardID)
                {
                    // Reading the sub-type byte needs at least three bytes of data.
                    byte type = data[2];
                    switch (type)
                    {
                        case 0:
                            {
                                ddf = CreateTypeZero(data, currentBlockStart);
                                break;
                            }
                        // Handle types other than 0 as we go to the next smartcard
                        default:
                            {
                                // Other sub-types keep the card ID and the sub-type byte, so the
                                // card can be identified without parsing any blocks.
                                ddf = new SmartCardBase(SmartCardTypeZero.TypeZeroCardID, data[2]);
                                break;
                            }
                    }
                }
                else
                {
                    // This smartcard format is not supported.
                    ddf = new SmartCardBase(info);
                }
            }
            return ddf;
        }

        /// <summary>
        /// Convert the SmartCard device data format into a Patient Therapy Device container.
        /// </summary>
        /// <param name="ptd"> Patient therapy device object</param>
        /// <param name="ddf"> device data format that is going to convert to ptd</param>
        public void Convert(PatientTherapyDeviceData ptd, IDeviceDataFormat ddf)
        {
            // Only type-zero cards carry convertible blocks. Base objects for unauthenticated or
            // unsupported cards leave ptd untouched.
            if (ddf is SmartCardTypeZero)
            {
                ConvertTypeZero(ptd, (SmartCardTypeZero)ddf);
            }
        }

        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Create Type Zero smartcard.
        /// </summary>
        /// <param name="data">byte array conversion of the SmartCard</param> 
        /// <param name="startBlock">Index into byte array that will start create SmartCard</param>
        /// <returns></returns>
        private static SmartCardBase CreateTypeZero(byte[] data, uint startBlock)
        {
            SmartCardTypeZero scT0 = null;
            
            try
            {
                uint currentBlockStart = 0;

                // Only layout 0 gets the full block walk. Any other value builds a card from its
                // information block alone.
                byte type = data[startBlock + 3];
                if (type == 0)
                {
                    // The information block is read from 0 to 20 and supplies the start and end
                    // addresses of every other block, so it must be parsed first.
                    currentBlockStart = 20;
                    IDeviceDataFormatFactoryFromSmartCard cibFactory = new CardInformationBlockFactory();
                    CardInformationBlockV0 cib = (CardInformationBlockV0)cibFactory.Create(data, 0, currentBlockStart);

                    IDeviceDataFormatFactoryFromSmartCard uidbFactory = new UserIDBlockFactory();
                    UserIDBlock uidb = (UserIDBlock)uidbFactory.Create(data, cib.StartAddrUIDB, cib.EndAddrUIDB);
                    
                    IDeviceDataFormatFactoryFromSmartCard cpbFactory = new CardPrescriptionBlockFactory();
                    CardPrescriptionBlock cpb = (CardPrescriptionBlock)cpbFactory.Create(data, cib.StartAddrCPB, cib.EndAddrCPB);

                    IDeviceDataFormatFactoryFromSmartCard cdcbFactory = new CardDataControlBlockFactory();
                    CardDataControlBlock cdcb = (CardDataControlBlock)cdcbFactory.Create(data, cib.StartAddrCDCB, cib.EndAddrCDCB);

                    CardDataBlock cdb = null;
                    // The data block can only be located through a version-0 control block, which
                    // gives the data version and data range. Otherwise the card is built with a
                    // null data block.
                    if (cdcb is CardDataControlBlockV0)
                    {
                        CardDataControlBlockV0 cdcbV0 = (CardDataControlBlockV0)cdcb;
                        IDeviceDataFormatFactoryFromSmartCard cdbFactory = new CardDataBlockFactory(cdcbV0.CDBVersion, cib.StartAddrCDB, cib.EndAddrCDB);
                        cdb = (CardDataBlock)cdbFactory.Create(data, cdcbV0.BeginData, cdcbV0.EndData);
                    }
                    
                    scT0 = new SmartCardTypeZero(cib, uidb, cpb, cdcb, cdb);
                }
                else
                {
                    // If this is a higher version SmartCard, all we need is an Information Block w/the Version in TYPE field
                    IDeviceDataFormatFactoryFromSmartCard cibFactory = new CardInformationBlockFactory();
                    // Higher layouts read only the information block's first bytes, up to index 3,
                    // so the version in the type field can be reported.
                    CardInformationBlock cib = (CardInformationBlock)cibFactory.Create(data, 0, 3);
                    scT0 = new SmartCardTypeZero(cib, null, null, null, null);
                }
            }
            catch (InvalidSmartcardFormatException)
            {
                // Someone up the stack is going to deal with this
               throw;
            }
            catch (System.Exception)
            {
                // Right now we do not want to crash - just return what SmartCard object exists
            }
            // Format errors propagate so the caller can reject the card. Any other exception is
            // swallowed, and because scT0 is only assigned after every block parses, the result is
            // then null.
            return scT0;
        }
        /// <summary>
        /// Convert the Type Zero smart card to device container
        /// </summary>
        /// <param name="ptd">Patient therapy device to hold the device data format information.</param>
        /// <param name="scT0">SmartCard type zero device data format object.</param>
        private static void ConvertTypeZero(PatientTherapyDeviceData ptd, SmartCardTypeZero scT0)
        {
            // UIDB is null for higher-layout cards. The user ID converter acts only on
            // UserIDBlockV2, and null never matches an is test, so ptd is left unchanged.
            UserIDBlock uidb = scT0.UIDB;
            IDeviceDataFormatFactory uidbFactory = new UserIDBlockFactory();
            uidbFactory.Convert(ptd, uidb);

            // Now process the CDB
            CardDataBlock cdb = scT0.CDB;
            // When the card has no data block, the Error version is passed so the data block
            // factory still gets the call, with a null block.
            IDeviceDataFormatFactory cdbFactory = new CardDataBlockFactory(cdb == null ? CardDataBlockVersion.Error : cdb.Version);
            cdbFactory.Convert(ptd, cdb);
            
        }

        #endregion Private Methods
    }

}
