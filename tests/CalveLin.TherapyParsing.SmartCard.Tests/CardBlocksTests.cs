/*
 * Tests of the smart card readers, run with xUnit. Most of them build a card image in memory
 * through CardImage, call Read to get a SmartCardTypeZero, and then check each block it parses:
 * card information, user ID, prescription, data control and card data. Checksums are checked by
 * comparing each block's recorded value with its computed value, not against fixed numbers. Other
 * tests pass short byte arrays straight to SmartCardFactory.Create. The last two check Convert,
 * which turns a card into PatientTherapyDeviceData or throws.
 */
using System;
using System.Globalization;
using System.Linq;
using CalveLin.TherapyDataContainers;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using CalveLin.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.SimpleComplianceCDB;
using CalveLin.TherapyDataContainers.Exception;
using CalveLin.TherapyDataContainers.PTD;
using CalveLin.TherapyParsing.SmartCard.Decoders.SmartCardBlocks;
using Xunit;

namespace CalveLin.TherapyParsing.SmartCard.Tests
{
    public class CardBlocksTests
    {
        [Fact]
        public void ReadsTheBlocksOfATypeZeroCard()
        {
            // The fourth argument sets the end of the card data area, and the CIB reports it back
            // as EndAddrCDB. The data control block is written with begin and end both at 0x200.
            CardImage image = new CardImage((byte)CardDataBlockVersion.SimpleCompliance, 0x200, 0x200, 0x3FF);
            image.WriteCdcb((byte)CardDataBlockVersion.SimpleCompliance, 0x200, 0x200, false);

            SmartCardTypeZero card = image.Read();

            Assert.Equal(21065, card.CardID);
            // Assert.IsType returns the block already cast, so its version 0 fields can be read
            // without a separate cast.
            CardInformationBlockV0 cib = Assert.IsType<CardInformationBlockV0>(card.CIB);
            Assert.Equal(cib.RecordedChecksum, cib.ComputedChecksum);
            // The expected list pairs each block's start and end address in block order. Each
            // block starts one past the end of the one before it: the UIDB ends at 140 and the CPB
            // starts at 141.
            Assert.Equal(new uint[] { 21, 140, 141, 162, 163, 177, 178, 0x3FF },
                new[] { cib.StartAddrUIDB, cib.EndAddrUIDB, cib.StartAddrCPB, cib.EndAddrCPB, cib.StartAddrCDCB, cib.EndAddrCDCB, cib.StartAddrCDB, cib.EndAddrCDB });

            UserIDBlockV2 uidb = Assert.IsType<UserIDBlockV2>(card.UIDB);
            Assert.Equal(uidb.RecordedChecksum, uidb.ComputedChecksum);
            Assert.Equal(new[] { "PID42", "Ada", "Lovelace", "SN123", "M500", "note" },
                new[] { uidb.PersonalID, uidb.PatientFName, uidb.PatientLName, uidb.SerialNumber, uidb.ModelNumber, uidb.TextData });

            CardPrescriptionBlockV0 cpb = Assert.IsType<CardPrescriptionBlockV0>(card.CPB);
            Assert.Equal(cpb.RecordedChecksum, cpb.ComputedChecksum);
            Assert.Equal(new byte[] { 0, 7, 1, 1 }, new[] { cpb.PrescrType, cpb.FormatCode, cpb.ErasePermission, cpb.ReadyForUse });
            Assert.Equal(5, cpb.DeviceSettings.Count);

            CardDataControlBlockV0 cdcb = Assert.IsType<CardDataControlBlockV0>(card.CDCB);
            Assert.Equal(1, cdcb.CDBVersion);
            Assert.Equal(cdcb.RecordedVersionChecksum, cdcb.ComputedVersionChecksum);
            Assert.Equal(1, cdcb.ValidFlag);
            Assert.Equal(cdcb.RecordedControlBlockChecksum, cdcb.ComputedControlBlockChecksum);
            // Begin and end of data are equal, and the card data block read from this card is then
            // expected to hold no sessions.
            Assert.Equal(0x200u, cdcb.BeginData);
            Assert.Equal(0x200u, cdcb.EndData);

            SimpleComplianceEventCDB cdb = Assert.IsType<SimpleComplianceEventCDB>(card.CDB);
            Assert.Equal(CardDataBlockVersion.SimpleCompliance, cdb.Version);
            Assert.Empty(cdb.Sessions);
        }

        [Fact]
        public void CardsItCannotReadKeepTheirIdAndType()
        {
            // The card ID is read from the first two bytes, high byte first. So 0x52, 0x49 gives
            // 0x5249, which is 21065, and 0x12, 0x34 gives 0x1234, while a lone byte leaves the ID
            // at 0. The third byte becomes the card type. Each of these three inputs comes back as
            // a plain SmartCardBase.
            SmartCardBase unauthenticated = (SmartCardBase)SmartCardFactory.Create(new byte[] { 0x52 });
            SmartCardBase otherId = (SmartCardBase)SmartCardFactory.Create(new byte[] { 0x12, 0x34, 0 });
            SmartCardBase otherType = (SmartCardBase)SmartCardFactory.Create(new byte[] { 0x52, 0x49, 1, 0 });

            Assert.IsType<SmartCardBase>(unauthenticated);
            Assert.Equal(0, unauthenticated.CardID);
            Assert.IsType<SmartCardBase>(otherId);
            Assert.Equal(0x1234, otherId.CardID);
            Assert.IsType<SmartCardBase>(otherType);
            Assert.Equal(21065, otherType.CardID);
            Assert.Equal(1, otherType.CardType);
        }

        [Fact]
        public void ANewerCardInformationBlockGivesOnlyItsVersion()
        {
            CardImage image = new CardImage((byte)CardDataBlockVersion.Empty, 0, 0);
            // Setting the byte at index 3 to 1 makes the CIB version 1. The reader answers that
            // with a bare CardInformationBlock and reads none of the blocks after it.
            image.Data[3] = 1;

            SmartCardTypeZero card = image.Read();

            Assert.IsType<CardInformationBlock>(card.CIB);
            Assert.Equal(1, card.CIB.Version);
            Assert.Null(card.UIDB);
            Assert.Null(card.CDB);
        }

        [Fact]
        public void BlocksOfUnknownVersionsHoldJustTheirVersion()
        {
            CardImage image = new CardImage((byte)CardDataBlockVersion.Empty, 0, 0);
            // The reader does not know version bytes 3, 4 and 5 at the block starts. For each one
            // it keeps only the version in the base block type, and it reads no CDB.
            image.Data[CardImage.UidbStart] = 3;
            image.Data[CardImage.CpbStart] = 4;
            image.Data[CardImage.CdcbStart] = 5;

            SmartCardTypeZero card = image.Read();

            Assert.IsType<UserIDBlock>(card.UIDB);
            Assert.Equal(3, card.UIDB.Version);
            Assert.IsType<CardPrescriptionBlock>(card.CPB);
            Assert.Equal(4, card.CPB.Version);
            Assert.IsType<CardDataControlBlock>(card.CDCB);
            Assert.Equal(5, card.CDCB.Version);
            Assert.Null(card.CDB);
        }

        // Prescription data: 16-bit words 80, 260, 150, 20, 6415 and bytes 1, 4, 0, 150, 0, 20, 25, 15, 3, 2, 1, 4, 5, 6 at their offsets.
        [Theory]
        [InlineData(0, "EPAP=8 EPRLevel=1 EPRType=4 IPRLevel=0 RampEnabled=150")]
        [InlineData(1, "MinIPAP=8 MinEPAP=26 IPRLevel=0 RampEnabled=150")]
        [InlineData(3, "MaxIPAP=8 MaxEPAP=26 EPRLevel=0 EPRType=150 IPRLevel=0 RampEnabled=20")]
        [InlineData(6, "EPAP=8 EPRLevel=1 EPRType=4 IPRLevel=0 RampEnabled=150")]
        [InlineData(8, "MaxIPAP=8 MaxEPAP=26 IPAPHighLimit=0 MaxInspTime=15 EPRLevel=0 EPRType=20 IPRLevel=25 RampEnabled=15")]
        [InlineData(11, "MaxIPAP2=8 MaxEPAP2=26 MaxPS=15 IPRLevel=0 RampEnabled=20")]
        [InlineData(10, "MinIPAP=8 MinEPAP=26 IPRLevel=0 RampEnabled=150")]
        [InlineData(12, "EPAP=8 EPRType=1 IEFlowLimit=4 EIApnTrigCrit=0 EIApnDetSens=150 MaxEIPresSupport=0")]
        [InlineData(13, "MaxIPAP=8 MaxEPAP=26 EPRType=0 IEFlowLimit=150 EIApnTrigCrit=0 EIApnDetSens=20 MaxEIPresSupport=25")]
        [InlineData(14, "MinIPAP=8 MinEPAP=26 EPRType=0 IEFlowLimit=150 EIApnTrigCrit=0 EIApnDetSens=20 MaxEIPresSupport=25 MinEIPresSupport=15")]
        [InlineData(15, "MaxIPAP2=8 MaxEPAP2=26 MaxPS=15 EPRType=0 IEFlowLimit=20 EIApnTrigCrit=25 EIApnDetSens=15 MaxEIPresSupport=3")]
        [InlineData(18, "MaxEPAP2=8 MinIPAP2=26 MaxPS=15 MinPS=20 EPRLevel=25 EPRType=15 IPRLevel=3 RampEnabled=2")]
        [InlineData(20, "MaxEPAP2=8 MinIPAP2=26 MaxPS=15 MinPS=20 IPAPHighLimit=25 MaxInspTime=1.5 EPRLevel=3 EPRType=2 IPRLevel=1 RampEnabled=4")]
        [InlineData(22, "MaxEPAP2=8 MinIPAP2=26 MaxPS=15 SmartStartLevel=0 IPAPHighLimit=20 MaxInspTime=2.5 EPRLevel=15 EPRType=3 RampEnabled=2")]
        [InlineData(23, "MinEPAP=8 MaxIPAP2=26 FixedBackupRR=15 FixedBackupInspTime=2 MaxPS=641.5 SmartStartLevel=3 IPAPHighLimit=2 MaxInspTime=0.1 EPRLevel=4 EPRType=5 EIApnTrigCrit=6")]
        [InlineData(5, "")]
        public void EachPrescriptionTypeGivesItsScaledSettings(byte type, string expected)
        {
            CardImage image = new CardImage((byte)CardDataBlockVersion.Empty, 0, 0);
            image.WritePrescription(type, new byte[] { 0x00, 0x50, 0x01, 0x04, 0x00, 0x96, 0x00, 0x14, 0x19, 0x0F, 0x03, 0x02, 0x01, 0x04, 0x05, 0x06 });

            CardPrescriptionBlockV0 cpb = (CardPrescriptionBlockV0)image.Read().CPB;

            Assert.Equal(type, cpb.PrescrType);
            // Settings are joined in DeviceSettings order using the invariant culture, so
            // fractional values such as 1.5 print with a point on any machine. Type 5 expects an
            // empty string, so it yields no settings.
            Assert.Equal(expected, string.Join(" ", cpb.DeviceSettings.Select(s => s.Element + "=" + System.Convert.ToString(s.Value, CultureInfo.InvariantCulture))));
        }

        [Fact]
        public void ConvertCarriesTheDeviceOfTheUserIdBlock()
        {
            // The image has a SimpleCompliance CDB with an empty data range. The converted data
            // therefore carries the user ID block's serial and model numbers and no sessions.
            PatientTherapyDeviceData ptd = new CardImage((byte)CardDataBlockVersion.SimpleCompliance, 0x200, 0x200).Convert();

            Assert.Equal("SN123", ptd.SerialNumber);
            Assert.Equal("M500", ptd.ModelNumber);
            Assert.Empty(ptd.Sessions);
        }

        // An Error CDB version gives a card without a CDB.
        [Theory]
        [InlineData(CardDataBlockVersion.Empty, "Cannot convert empty SmartCard to Patient Therapy Data.")]
        [InlineData(CardDataBlockVersion.Error, "Cannot convert SmartCard to Patient Therapy Data.  Unsupported type encountered.")]
        public void ConvertRefusesAnEmptyOrUnreadCard(uint version, string message)
        {
            CardImage image = new CardImage((byte)version, 0, 0);
            SmartCardTypeZero card = image.Read();
            // For Empty the card still has a CDB that reports that version, while for Error the
            // CDB is null. The cast to uint? gives both branches one nullable type, so they can be
            // compared with card.CDB?.Version.
            Assert.Equal(version == CardDataBlockVersion.Empty ? version : (uint?)null, card.CDB?.Version);

            // Messages are compared exactly, including the double space in the second one.
            TherapyDeviceDataException e = Assert.Throws<TherapyDeviceDataException>(() => new SmartCardFactory().Convert(new PatientTherapyDeviceData(), card));
            Assert.Equal(message, e.Message);
        }
    }
}
