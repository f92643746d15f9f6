/*
 * Drives the field-service app on the phone through its screens and checks what the server's views
 * give back. The first test adds an hour line to an open order and finds its hour type in the hour
 * overview. The second puts an order on the sign list and checks that the list shows only that
 * customer's orders. The third saves a photo as a document, checks that it has one offline
 * attachment, and finds it again through the online document search.
 */
using System;
using System.IO;
using System.Linq;
using Calvetro.FieldService.Repositories;
using CyveTix.App;
using DryIoc;
using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>
    /// What the server's views give back of the engineer's entries: a new line's hour type in
    /// the hour overview, a customer's own sign list, and a photo's document with its attachment.
    /// </summary>
    public partial class FieldServiceJobsTests
    {
        [Fact]
        public void ANewHourLinesTypeShowsInTheHourOverview()
        {
            OpenOrder();
            AddLine("Add Hour", "row: Travel hour | SRV-TRV");
            _phone.Send("back");
            Menu("Hour overview");
            _phone.Send("type " + Number("date: " + DateTime.Today.ToString("yyyy-MM-dd")) + " 2026-12-14");
            // The overview row joins order number, customer, order description and the new line's
            // hour type.
            Assert.Contains("5001 Bright Marine BV - Pump P-12 leaking | Travel hour", _phone.Screen());
        }

        [Fact]
        public void ACustomersSignListHoldsOnlyItsOwnOrders()
        {
            OpenOrder();
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: Add to signlist");
            Tap("tap: Got it!");
            Tap("tap: (RoundButtonView_btn)");
            var list = Tap("tap: Sign list");
            Assert.Contains("Bright Marine BV - Pump P-12 leaking", list);
            // The second customer's orders must be left out even though they exist on the server.
            Assert.DoesNotContain("Tulip Foods", list);
        }

        [Fact]
        public void APhotosDocumentKeepsItsAttachmentAndIsListedOnline()
        {
            MediaPicture("leak.png");
            OpenOrder();
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: Photo");
            Tap("button: Camera");
            Tap("button: Original");
            Type("(empty)", "Leak under pump P-12");
            Assert.Contains("Images uploaded successfully", Tap("button: Save"));
            // The document is found in the server's store by its subject; its ID then selects the
            // attachments kept on the device, which must number exactly one.
            var document = Guid.Parse((string)Server.Program.Store.Rows(Server.Program.Store.Get("Document"), null).Single(d => (string)d["Subject"] == "Leak under pump P-12")["ID"]);
            Assert.Single(Run(() => IoC.Container.Resolve<IFSDocumentRepository>().GetOfflineAttachments(document)));

            Tap("tap: (IconLabelButtonView_btnIcon)");
            Tap("tap: Documents");
            // Finding the document through the online search shows that the upload reached the
            // server and not just the device.
            Assert.Contains("Leak under pump P-12", Tap("button: Search more online"));
        }
    }
}
