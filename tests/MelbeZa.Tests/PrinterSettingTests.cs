using System;
using System.Linq;
using MelbeZa.Model.db;
using Xunit;

namespace MelbeZa.Tests
{
    public class PrinterSettingTests
    {
        [Fact]
        public void PrinterSettingsAreSavedReadAndDeleted()
        {
            using (var till = new Till())
            {
                var db = till.Db;
                var kitchen = new PrinterSetting { StoreId = 1, Name = "Kitchen", PrinterDriverType = "WIN", PrinterDestination = "EPSON", NumberCols = 42, PrintCopies = 1, ValidProductGroupIds = "1,2", Activated = true };
                kitchen.SaveMaxLength(30);
                kitchen = db.SavePrinterSetting(kitchen);
                var label = db.SavePrinterSetting(new PrinterSetting { StoreId = 1, Name = "Sticker [LBL]", PrinterDriverType = "WIN", PrinterDestination = "ZEBRA", NumberCols = 32, PrintCopies = 1 });
                Assert.True(kitchen.Id > 0 && label.Id > kitchen.Id);

                var read = db.GetPrinterSettingById(kitchen.Id);
                Assert.Equal("EPSON", read.PrinterDestination);
                Assert.Equal(30, read.GetMaxLength());
                Assert.Equal("Kitchen", db.GetActivePrinterSettings(1).Single().Name);

                read.PrintCopies = 2;
                db.SavePrinterSetting(read);
                Assert.Equal(2, db.GetPrinterSettings(1).Single(p => p.Id == kitchen.Id).PrintCopies);

                db.SavePrinterSettingExtraQueue(read);
                db.SavePrinterSettingExtraQueue(read);
                Assert.Equal(2, db.GetPrinterSettingExtraQueuSeq(kitchen.Id));
                Assert.Equal(30, db.GetPrinterSettingById(kitchen.Id).GetMaxLength());

                db.DeletePrinterSetting(read);
                Assert.Equal(new[] { label.Id }, db.GetPrinterSettings(1).Select(p => p.Id));
                Assert.Equal(label.Id, Helper.Utility.GetLabelPrinter(db.GetPrinterSettings(1)).Id);
            }
        }
    }
}
