/*
 * Pins down MaintenanceDocumentType as a class with fixed instances: | and & give new instances
 * named after their number with an empty description, a null operand gives None, casts from int
 * give back the shared instances or None for an unknown number, and casting null to int throws.
 */
using VELTADEX.Maintenance.Reports;
using Xunit;

namespace Maintenance.Reports.Tests
{
    public class MaintenanceDocumentTypeTests
    {
        [Fact]
        public void OperatorsMakeNewInstancesNamedAfterTheNumber()
        {
            var both = MaintenanceDocumentType.Intervention | MaintenanceDocumentType.Invoice;
            Assert.Equal((3, "3", ""), (both.Value, both.Name, both.Description));
            var common = both & MaintenanceDocumentType.Invoice;
            Assert.Equal(2, common.Value);
            // Even with value 2, the result of & is not the Invoice instance, so a reference
            // comparison with Invoice is false.
            Assert.NotSame(MaintenanceDocumentType.Invoice, common);
            Assert.Same(MaintenanceDocumentType.None, MaintenanceDocumentType.Invoice | null);
            Assert.Same(MaintenanceDocumentType.None, null & MaintenanceDocumentType.Invoice);
        }

        [Fact]
        public void Conversions()
        {
            Assert.Equal(new[] { 0, 1, 2 }, new[] { (int)MaintenanceDocumentType.None, (int)MaintenanceDocumentType.Intervention, (int)MaintenanceDocumentType.Invoice });
            Assert.Same(MaintenanceDocumentType.Intervention, (MaintenanceDocumentType)1);
            Assert.Same(MaintenanceDocumentType.Invoice, (MaintenanceDocumentType)2);
            Assert.Same(MaintenanceDocumentType.None, (MaintenanceDocumentType)7);
            Assert.Throws<System.NullReferenceException>(() => (int)(MaintenanceDocumentType)null);
        }
    }
}
