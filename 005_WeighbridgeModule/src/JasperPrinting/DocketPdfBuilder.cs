/*
 * Turns a weighbridge ticket, or a driver's overweight offence, into a PDF. It fills an XML
 * template with named values and hands the result to a Jasper report through a batch script.
 * CreatePdf and CreatePdfForOverweightNotice each build a string-to-string dictionary of
 * placeholder values, with ticket values coming from GenerateTemplateValues and FillDriverInfo,
 * then pass it to DoCreatePdf. DoCreatePdf first refreshes the shipped template and Jasper folders
 * under the app data path, replaces each {{key}} in the template with the XML-escaped value,
 * writes input.xml and runs GeneratePdf.bat with the Jasper file and output paths. Both public
 * methods return the output PDF path, or an empty string with the error set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using GenLib.Utils;
using WeighbridgeModule.Config;
using WeighbridgeModule.Model;
using WeighbridgeModule.Repository;
using WeighbridgeModule.ViewModel;
using WeightData = GenLib.Periphery.Scale.WeightData;
using UnitOfMessure = GenLib.Periphery.Scale.UnitOfMessure;
using AutoRunScript = GenLib.Utils.AutoRunScript;
using WeighbridgeModule.Helper;

namespace WeighbridgeModule.JasperPrinting
{
    internal static class DocketPdfBuilder
    {
        /// <summary>
        /// Source name passed to Logger by most calls in this class; CreatePdf and
        /// CreatePdfForOverweightNotice pass the same text as a literal instead.
        /// </summary>
        private static readonly string LogSource = "DocketPdfBuilder";

        /// <summary>
        /// Used in two places: under Program.AppDataPath for the installed copies and beside the
        /// exe for the shipped ones.
        /// </summary>
        public static readonly string JasperFilesFolderName = "JasperFiles";

        /// <summary>
        /// Formats a time as the current culture's short date plus short time, or "N/A" for null.
        /// Unspecified times are taken as already local, UTC times are shifted to local, and Local
        /// times are used as they are.
        /// </summary>
        private static string GetLocalDateTimeText(DateTime? time)
        {
            if (!time.HasValue)
            {
                return "N/A";
            }

            var localTime = time.Value;
            if (time.Value.Kind == DateTimeKind.Unspecified)
            {
                // SpecifyKind changes only the label, not the clock value, so a stored unspecified
                // 09:30 still prints as 09:30.
                localTime = DateTime.SpecifyKind(time.Value, DateTimeKind.Local);
            }
            else if (time.Value.Kind == DateTimeKind.Utc)
            {
                localTime = time.Value.ToLocalTime();
            }

            return string.Format("{0} {1}", localTime.ToShortDateString(), localTime.ToShortTimeString());
        }

        /// <summary>
        /// Null and empty strings become "N/A"; any other text passes through unchanged.
        /// </summary>
        private static string FormatStringText(string s)
        {
            return string.IsNullOrEmpty(s) ? "N/A" : s;
        }

        /// <summary>
        /// Converts into the ticket's billing unit before formatting, so every weight on one docket
        /// is printed in the same unit.
        /// </summary>
        private static string FormatWeightText(WeightData weight, UnitOfMessure billingUnit)
        {
            weight = weight.ConvertTo(billingUnit);
            return WeightData.GetStandardWeightText(weight, true);
        }

        /// <summary>
        /// Creates the folder on first use and installs the Jasper files shipped with the program;
        /// an IOException is only logged, so the path comes back even when it does not exist.
        /// </summary>
        public static string JasperFilesPath
        {
            get
            {
                var path = Path.Combine(Program.AppDataPath, JasperFilesFolderName);
                try
                {
                    InstallShippedFiles(JasperFilesFolderName);
                }
                catch (IOException ex)
                {
                    Logger.Error(LogSource,
                        string.Format("Error when creating Jasper files folder: {0}", ex.Message));
                }
                return path;
            }
        }

        /// <summary>
        /// Copies the files the program ships in a folder of this name beside its exe into the
        /// data folder's folder of the same name, where one is missing or older, and returns the
        /// data folder's path.
        /// </summary>
        private static string InstallShippedFiles(string folderName)
        {
            var path = Path.Combine(Program.AppDataPath, folderName);
            Directory.CreateDirectory(path);
            var shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folderName);
            if (Directory.Exists(shipped))
            {
                foreach (var file in Directory.GetFiles(shipped))
                {
                    var target = Path.Combine(path, Path.GetFileName(file));
                    // Copies when the installed file is missing or its UTC write time is older
                    // than the shipped one; an installed file of the same age or newer is left
                    // alone, so a local copy with a later time is kept.
                    if (!File.Exists(target) || File.GetLastWriteTimeUtc(target) < File.GetLastWriteTimeUtc(file))
                    {
                        Logger.Info(LogSource, string.Format("Installing {0}", target));
                        // Overwrite must be true because the target may already exist as an older
                        // copy.
                        File.Copy(file, target, true);
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Builds the placeholder dictionary for one ticket. Later steps overwrite earlier keys:
        /// the billing-type branch replaces the weight-based tonnage, weight and gross and tare
        /// times. customer, driver and session may be null and then yield "N/A" or skip their
        /// lookups, while ticket is dereferenced throughout. Sub-tickets are handled by calling
        /// this method again for each one.
        /// </summary>
        private static Dictionary<string, string> GenerateTemplateValues(Session session, Ticket ticket, Customer customer, ExtDriver driver)
        {
            var values = new Dictionary<string, string>();

            // Billing unit used for every weight below, including the minimum weight.
            var billingUnit = ticket.GetBillingUnitForWeight();

            values["booking_no"] = FormatStringText(ticket.BookingNum);
            values["purchase_order_no"] = FormatStringText(ticket.PONumber);
            values["Comment"] = FormatStringText(ticket.Comment);

            // The format keeps at least one decimal and up to six: 1234 gives "1234.0", 12.5 gives
            // "12.5".
            values["cust_number"] = ticket.CustomerNumber.ToString("0.0#####");
            values["cust_address_1"] = customer == null ? "N/A" : customer.AddressLine1;
            values["cust_city"] = customer == null ? "N/A" : customer.City;
            values["cust_name"] = customer == null ? "N/A" : customer.Name;
            var termsText = string.Empty;
            if (customer == null)
            {
                termsText = "N/A";
            }
            else
            {
                // The terms code is matched case-insensitively; if nothing matches, the text is
                // empty rather than "N/A", which is used only when there is no customer.
                var termsCode = SessionRepository.GetTermsCodes().Find(x =>
                    string.Equals(x.Code, customer.TermsCode, StringComparison.InvariantCultureIgnoreCase));
                termsText = termsCode == null
                    ? string.Empty
                    : String.Format("({0}) {1}", termsCode.Code, termsCode.Description);
            }

            values["cust_terms_code"] = termsText;

            values["gross_datetime"] = GetLocalDateTimeText(ticket.WeightGrossTime);
            values["gross_weight"] = FormatWeightText(ticket.WeightGross, billingUnit);
            values["gross_weight_is_manual"] = (ticket.WeightGrossSource == TicketWeightSource.ManualInput).ToString();

            values["tare_datetime"] = GetLocalDateTimeText(ticket.WeightTareTime);
            values["tare_weight"] = FormatWeightText(ticket.WeightTare, billingUnit);
            values["tare_weight_is_manual"] = (ticket.WeightTareSource == TicketWeightSource.ManualInput).ToString();

            values["tonnage"] = FormatWeightText(ticket.WeightNetCombined, billingUnit);
            // weight duplicates tonnage, and both are reassigned together in the quantity and
            // volume branches.
            values["weight"] = values["tonnage"];

            values["first_weight"] = FormatWeightText(ticket.WeightInCombined, billingUnit);
            values["first_weight_datetime"] = GetLocalDateTimeText(ticket.WeightInTime);

            values["second_weight"] = FormatWeightText(ticket.WeightOutCombined, billingUnit);
            values["second_weight_datetime"] = GetLocalDateTimeText(ticket.WeightOutTime);

            var billingUnitDescription = string.Empty;

            // Weight billing keeps the net weight texts and uses the unit's standard text; a
            // billing type outside the three branches leaves billing_unit empty and keeps the
            // weight values.
            if (ticket.BillingUnitType == TicketBillingType.Weight)
            {
                billingUnitDescription = WeightData.GetStandardUomText(billingUnit);
            }
            else if (ticket.BillingUnitType == TicketBillingType.Quantity)
            {
                // For quantity billing, tonnage and weight carry the count, and both gross and
                // tare times show the quantity's update time.
                billingUnitDescription = ticket.BillingUnit;
                values["Quantity"] = ticket.Quantity.ToString();

                values["tonnage"] = ticket.Quantity.ToString();
                values["weight"] = values["tonnage"];
                values["gross_datetime"] = GetLocalDateTimeText(ticket.QuantityUpdatedTime);
                values["tare_datetime"] = GetLocalDateTimeText(ticket.QuantityUpdatedTime);
            }
            else if (ticket.BillingUnitType == TicketBillingType.Volume)
            {
                billingUnitDescription = ticket.BillingUnit;
                values["Volume"] = ticket.VolumeAmount.ToString();

                // Volume billing formats the amount with its unit through
                // TicketViewModel.GetVolumeText, and the raw amount also goes into Volume.
                values["tonnage"] = TicketViewModel.GetVolumeText(ticket.VolumeAmount, ticket.BillingUnit, true);
                values["weight"] = values["tonnage"];
                values["gross_datetime"] = GetLocalDateTimeText(ticket.VolumeUpdatedTime);
                values["tare_datetime"] = GetLocalDateTimeText(ticket.VolumeUpdatedTime);
            }

            values["hauler_container_type"] = FormatStringText(ticket.ContainerType);
            // A hauler number of zero prints as "N/A"; any other value uses its default ToString.
            values["hauler_number"] = ticket.HaulerNumber == decimal.Zero ? "N/A" : ticket.HaulerNumber.ToString();
            values["hauler_truck_no"] = FormatStringText(ticket.TruckNumber);
            values["hauler_truck_plate_no"] = FormatStringText(ticket.TruckPlateNumber);

            values["billing_unit"] = billingUnitDescription;
            // Money fields use the "C" format, so the symbol, separators and decimals follow the
            // current culture.
            values["billing_rate"] = ticket.BillingRate.ToString("C");
            values["paid_by"] = FormatStringText(ticket.PaidBy);
            values["total_charge"] = ticket.GrandTotalChargeExcTax.ToString("C");
            values["total_chgs"] = ticket.GrandTotalChargeExcTax.ToString("C");
            values["tax"] = ticket.GrandTax.ToString("C");
            values["invoice_total"] = ticket.GrandTotalChargeIncTax.ToString("C");

            values["PaymentAmount"] = ticket.PaymentAmount.ToString("C");
            values["VoucherPayment"] = ticket.VoucherPayment.ToString("C");
            values["CashPayment"] = ticket.CashPayment.ToString("C");
            values["CardPayment"] = ticket.CardPayment.ToString("C");

            values["scale_site_name"] = Program.InstallationSettings.ScaleSiteName;
            values["scale_site_number"] = Program.InstallationSettings.SiteNumber;
            values["site_number"] = Program.InstallationSettings.SiteNumber;

            var embeddedRate = ticket.GetEmbeddedRate();
            // A ticket without an embedded rate only logs a warning, and none of the swing_rate
            // keys are set.
            if (embeddedRate == null)
            {
                Logger.Warn(LogSource, string.Format("No embedded rate info is found"));
            }
            else
            {
                if (embeddedRate.SwingRateEnabled && session != null)
                {
                    // A swing rate that fails to resolve is logged and flagged false, and the PDF
                    // is still produced. When swing rates are off, or there is no session to
                    // resolve them, "swing_rate_enabled" is never set.
                    var swingInfo = session.GetSwingRateInfo(ticket, embeddedRate);
                    if (string.IsNullOrEmpty(swingInfo.Error))
                    {
                        values["swing_rate_enabled"] = true.ToString();
                        values["swing_rate_per_m3"] = embeddedRate.SwingRatePerM3.ToString("C");
                        values["swing_rate_density"] = embeddedRate.SwingDensity.ToString("0.0##");
                        values["swing_rate_excess_per_tonne"] = embeddedRate.SwingRateExcessPerTonne.ToString("C");

                        values["swing_rate_name"] = swingInfo.Name;
                        values["density"] = swingInfo.Density.ToString("0.0##");
                        values["container_volume"] = swingInfo.Container.VolumeM3.ToString("0.0##");
                    }
                    else
                    {
                        values["swing_rate_enabled"] = false.ToString();
                        Logger.Warn(LogSource, String.Format("Failed to get swing rate info: {0}", swingInfo.Error));
                    }
                }
            }

            // With no session the lookup is skipped and sub_location_name falls back to "N/A"; the
            // id itself is printed as stored.
            var subLocation = session?.SubLocations.Find(x => SiteNumHelper.IsSame(x.Id, ticket.SubLocationId));
            values["sub_location_id"] = FormatStringText(ticket.SubLocationId);
            values["sub_location_name"] = subLocation != null ? subLocation.Name : "N/A";

            // The ticket date prefers the last update time and falls back to the generation time.
            var time = ticket.UpdateTimeStamp ?? ticket.GenerationTime;
            values["ticket_date"] = GetLocalDateTimeText(time);
            values["ticket_number"] = FormatStringText(ticket.TicketNumber);
            values["ticket_status"] = ticket.Status.ToString();

            var wasteType = ticket.WasteType;
            if (session != null)
            {
                // The waste code is replaced by its description when the session lists it under a
                // case-insensitive match; otherwise the raw code is printed.
                var found = session.WasteTypesWithPrice
                    .Find(e => string.Equals(e.Code, ticket.WasteType, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                {
                    wasteType = found.Description;
                }
            }
            values["waste_type"] = FormatStringText(wasteType);
            values["serv_function"] = ticket.ServiceFunction.ToString();
            values["waste_id"] = FormatStringText(ticket.WasteId);
            values["license_type"] = FormatStringText(ticket.LicenseType);

            FillDriverInfo(driver, values);

            // BillingMinWeight is narrowed to float for WeightData and taken as already being in
            // the billing unit.
            var minWeight = new WeightData(Convert.ToSingle(ticket.BillingMinWeight), billingUnit);
            values["min_weight"] = FormatWeightText(minWeight, billingUnit);

            values["operator"] = session == null ? "N/A" : session.Token.User.UserName;
            // extra_item_count gives the number of extraNN_ groups filled below.
            values["extra_item_count"] = ticket.SubTickets.Count.ToString();

            if (ticket.SubTickets.Count > 0)
            {
                for (int subTicketIndex = 0; subTicketIndex < ticket.SubTickets.Count; subTicketIndex++)
                {
                    var subTicket = ticket.SubTickets[subTicketIndex];

                    // Each sub-ticket gets its own full value set, prefixed by its 1-based
                    // two-digit position: the first sub-ticket's cust_name becomes
                    // extra01_cust_name and the twelfth's becomes extra12_cust_name. A sub-ticket
                    // with its own sub-tickets nests further, giving keys such as
                    // extra01_extra01_tonnage.
                    var subTicketValues = GenerateTemplateValues(session, subTicket, customer, driver);
                    foreach (var value in subTicketValues)
                    {
                        var valueKey = string.Format("extra{0:D2}_{1}", subTicketIndex + 1, value.Key);
                        values[valueKey] = value.Value;
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Builds the ticket's values and renders them through Template.xml into the Dockets folder
        /// under the app data path. Returns the PDF path, or an empty string with error set when
        /// the Jasper file is missing or an IOException occurs.
        /// </summary>
        public static string CreatePdf(Session session, Ticket ticket, Customer customer, ExtDriver driver, string jasperFilename, out string error)
        {
            Logger.Info("DocketPdfBuilder",
                string.Format("Creating PDF for Jasper file: {0}", jasperFilename));

            error = null;

            string outputPath = Path.Combine(Program.AppDataPath, "Dockets");
            // The name is Docket_<ticket number>_<yyyy-MM-dd>_<HH-mm-ss>.pdf, taken from the local
            // clock; DoCreatePdf later swaps unsafe characters for underscores.
            string outputFile = string.Format("Docket_{0}_{1:yyyy-MM-dd}_{1:HH-mm-ss}.pdf",
                                              ticket.TicketNumber, DateTime.Now);

            var values = GenerateTemplateValues(session, ticket, customer, driver);

            return DoCreatePdf(values, "Template.xml", jasperFilename, outputPath, outputFile, out error);
        }

        /// <summary>
        /// Sets the four driver keys, each "N/A" when driver is null; both the ticket docket and
        /// the overweight notice use it.
        /// </summary>
        private static void FillDriverInfo(ExtDriver driver, Dictionary<string, string> param)
        {
            param["driver_id"] = driver == null ? "N/A" : driver.Id.ToString();
            param["driver_name"] = driver == null ? "N/A" : driver.FullName;
            param["driver_company"] = driver == null ? "N/A" : driver.Company;
            param["driver_mobile"] = driver == null ? "N/A" : driver.Mobile;
        }

        /// <summary>
        /// Builds the overweight notice values from the offence and its driver and renders them
        /// through TemplateOverweightNotice.xml into the OverweightNotice folder. offence.Driver
        /// must be set, since its LatestInduction is read.
        /// </summary>
        public static string CreatePdfForOverweightNotice(ExtDriverOffence offence, string jasperFilename, out string error)
        {
            Logger.Info("DocketPdfBuilder",
                string.Format("Creating PDF for Jasper file: {0}", jasperFilename));

            error = null;

            var param = new Dictionary<string, string>();
            FillDriverInfo(offence.Driver, param);

            // Without an induction, five levels are reported as -1; with one, the length of the
            // induction's array decides how many current_offence_count_level_N keys exist.
            var offenceCounts = Enumerable.Repeat(-1, 5).ToArray();
            ExtDriverInduction induction = offence.Driver.LatestInduction;
            if (induction != null)
            {
                offenceCounts = induction.OffencesByLevel;
            }
            for (int i = 0; i < offenceCounts.Length; i++)
            {
                param["current_offence_count_level_" + (i + 1)] = offenceCounts[i].ToString();
            }

            param["offence_level_count"] = ExtDriverOffence.OffenceLevelCount.ToString();
            // Limits are written for 1-based levels up to OffenceLevelCount, read from MaxPercent
            // and MaxOffenceAllowed at the same index, so both arrays need at least that many
            // entries.
            for (int i = 0; i < ExtDriverOffence.OffenceLevelCount; i++)
            {
                param["offence_max_over_percent_level_" + (i + 1)] = ExtDriverOffence.MaxPercent[i].ToString();
                param["offence_allowed_level_" + (i + 1)] = ExtDriverOffence.MaxOffenceAllowed[i].ToString();
            }

            param["over_weight_type"] = offence.OverweightType.ToString();
            param["gross_weight"] = WeightData.GetStandardWeightText(offence.Weight, true);
            // The maximum and overweight values are converted into the measured weight's unit, so
            // all three weights on the notice share one unit.
            param["max_weight"] = WeightData.GetStandardWeightText(offence.MaxWeight.ConvertTo(offence.Weight.Unit), true);
            param["over_weight"] = WeightData.GetStandardWeightText(offence.Overweight.ConvertTo(offence.Weight.Unit), true);
            // over_percent is culture-formatted with "P", which multiplies by 100;
            // over_percent_num keeps the unscaled value.
            param["over_percent"] = offence.Percent.ToString("P");
            param["over_percent_num"] = offence.Percent.ToString();
            param["site_num"] = offence.SiteNum.ToString();
            param["site_name"] = string.Empty;
            param["truck_num"] = offence.TruckNum;
            param["trailer_id"] = offence.TrailerID;
            // Times use the culture's short date but a fixed 24-hour HH:mm:ss.
            param["date_time"] = offence.Time.ToShortDateString() + " " + offence.Time.ToString("HH:mm:ss");
            var now = DateTime.Now;
            param["print_date_time"] = now.ToShortDateString() + " " + now.ToString("HH:mm:ss");

            var outputPath = Path.Combine(Program.AppDataPath, "OverweightNotice");
            // The file is named from the truck and the offence time rather than the print time, so
            // printing the same offence again produces the same name.
            var outputFile = string.Format("Overweight_{0}_{1:yyyy-MM-dd}_{1:HH-mm-ss}.pdf",
                                              offence.TruckNum, offence.Time);

            return DoCreatePdf(param, "TemplateOverweightNotice.xml", jasperFilename, outputPath, outputFile, out error);
            
        }

        /// <summary>
        /// Shared rendering step. Order matters: the JasperPrinting folder is installed first so
        /// the template and GeneratePdf.bat exist, the Jasper path is checked before anything is
        /// written, and input.xml is written before the script runs. Only IOException is caught;
        /// other exceptions reach the caller.
        /// </summary>
        private static string DoCreatePdf(Dictionary<string, string> param, 
            string templateFilename, 
            string jasperFilename, 
            string outputFolder, 
            string outputFile,
            out string error)
        {
            error = null;

            // 1st, replace the XML Template 
            string appPath = InstallShippedFiles("JasperPrinting");
            
            // Full path for the source template
            string templateFile = Path.Combine(appPath, templateFilename);

            // Now check the jasper filename passed in
            jasperFilename = Path.Combine(JasperFilesPath, jasperFilename);
            // A missing Jasper file stops before the template is read, returning an empty path
            // with the error set.
            if (!File.Exists(jasperFilename))
            {
                error = string.Format("Jasper file not found: {0}", jasperFilename);
                Logger.Error(LogSource, error);
                return string.Empty;
            }

            try
            {
                // Replace the variable placeholders
                var sb = new StringBuilder();
                string line;

                using (var r = new StreamReader(templateFile))
                {
                    while ((line = r.ReadLine()) != null)
                    {
                        // Every key is tried on every line. Contains is only a quick filter: a key
                        // like weight also appears inside gross_weight, but Replace still targets
                        // only the exact {{weight}} form.
                        foreach (string key in param.Keys)
                        {
                            if (line.Contains(key))
                            {
                                // We need to replace out the XML characters before saving.   
                                string new_item = SecurityElement.Escape(param[key]);

                                // Continue setting the line to the replacement value.
                                line = line.Replace("{{" + key + "}}", new_item);
                            }
                        }
                        // AppendLine restores the line break that ReadLine strips, so the written
                        // XML keeps the template's line structure.
                        sb.AppendLine(line);
                    }
                }

                // Remove unblanked trailing placeholders.
                string xml = Regex.Replace(sb.ToString(), @"\{\{.*\}\}", string.Empty);

                //Save XML to input.xml for Processing.
                templateFile = Path.Combine(appPath, "input.xml");

                // The filled template always goes to input.xml in the JasperPrinting folder,
                // replacing the previous run's file.
                using (var tw = new StreamWriter(templateFile))
                {
                    tw.Write(xml);
                }

                // Run the BAT file to generate the PDF
                templateFile = Path.Combine(appPath, "GeneratePdf.bat");

                if (!Directory.Exists(outputFolder))
                {
                    Directory.CreateDirectory(outputFolder);
                }

                // Any character other than a letter, digit, underscore, hyphen or dot becomes an
                // underscore, so ticket number A/12 yields Docket_A_12_...; this runs on the file
                // name only, after the folder is chosen.
                outputFile = Regex.Replace(outputFile, @"[^\w\-\.]", "_");
                outputFile = Path.Combine(outputFolder, outputFile);

                // Jasper parameters
                var parameters = string.Format(@"""{0}"" ""{1}""", jasperFilename, outputFile);

                // Run Batch file to generate pdf
                AutoRunScript.CallBatchScript(templateFile, parameters, true);

                // The returned path is the sanitized full path, which can differ from the name the
                // caller built.
                return outputFile;
            }
            catch (IOException ex)
            {
                error = string.Format("Error occured when generating PDF file: {0}",
                                              ex.Message);

                Logger.Error(LogSource, error);
            }

            // Reached only after an IOException, with the error text already set and logged.
            return string.Empty;
        }
    }
}
