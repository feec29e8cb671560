/*
 * Checks that ValidationResult.Combine with true as its third argument keeps one copy of items
 * with the same type, field and message, in order of first appearance, and with false keeps every
 * item.
 */
using RMSLib.AppData;
using Xunit;

namespace RMSLib.Tests
{
    public class ValidationResultTests
    {
        [Fact]
        public void CombineDropsItemsThatSayTheSame()
        {
            var a = new ValidationResult();
            a.Add(ValidationResultType.Error, "Weight", "Weight is missing");
            a.Add(ValidationResultType.Warning, "Rego", "Unknown vehicle");
            var b = new ValidationResult();
            b.Add(ValidationResultType.Error, "Weight", "Weight is missing");
            b.Add(ValidationResultType.Error, "Product", "Product is missing");
            b.Add(ValidationResultType.Warning, "Rego", "Unknown vehicle");

            ValidationResult both = ValidationResult.Combine(a, b, true);
            Assert.Equal("* Weight is missing\r\n* Product is missing\r\n".Replace("\r\n", System.Environment.NewLine), both.GetAllErrorMessages());
            Assert.Equal("* Unknown vehicle" + System.Environment.NewLine, both.GetAllWarningMessages());

            ValidationResult all = ValidationResult.Combine(a, b, false);
            // a has one error and b two, so there are three bullets; splitting on '*' gives one
            // piece more than there are bullets.
            Assert.Equal(3, all.GetAllErrorMessages().Split('*').Length - 1);
        }
    }
}
