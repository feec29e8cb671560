using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using GenLib.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalvariaApi;
using WeighbridgeModule.Model;
using WeighbridgeModule.Repository;
using WeighbridgeModule.Utils;

namespace WeighbridgeModule.Service
{
	/// <summary>
	/// Keeps per-login state in _user and _currentSession. Most public members depend on both
	/// having been set by Login or StartRecovery: CreateApiWithCredentials reads _user, and
	/// FillTicketData and FillInBookingData read the current session.
	/// </summary>
	class DalvariaTicketService : ITicketService
	{
		#region members
		/// <summary>
		/// Instance-level lock object. It serialises schema fetches only among callers that share
		/// this service instance.
		/// </summary>
		private object _schemaLocker = new object();

		private static readonly string LogSource = "DalvariaTicketService";
		/// <summary>
		/// Columns requested by the three booking queries. FillInBookingData reads each of these by
		/// name, so a column it reads must stay in this list or the server will not send it.
		/// </summary>
		private static readonly string _bookingDisplayFields = "truck_no,trans_no,trans_seq_no,status,trans_date,serv_code,serv_type,container_type,waste_type,customer,serv_name,serv_addr_1,serv_addr_2,serv_city,serv_state,serv_country,serv_zip,po_no,run_gen_batch,removal_serial_no,site_number,update_timestamp,containers,weight_tolerance";
		/// <summary>
		/// Sub-fields of the expanded tip_fee column, appended after ",|tip_fee;" in the booking
		/// queries. FillInBookingData parses ticket_number, weight and weight_unit out of the
		/// returned tip_fee JSON.
		/// </summary>
		private static readonly string _tipFeeDisplayFields = "$id,ticket_number,WeightIn,WeightOut,weight,weight_unit,waste_type,alt_qty,alt_qty_unit,volume,volume_unit,total_charge";

		private User _user;
		private Session _currentSession;
		/// <summary>
		/// Container codes allowed by the system/standard entry "ValidContainerTypes". An empty
		/// list means no restriction, and in that case GetContainerTypes leaves every item's
		/// IsValid untouched.
		/// </summary>
		private List<string> _validContainerTypes = new List<string>();
		/// <summary>
		/// Lazily filled from SessionRepository the first time FillCustomerData needs a branch
		/// title. After that it is not reloaded by this instance, so branches saved later by
		/// another login are not seen here.
		/// </summary>
		private List<Branch> m_allBranches;
		/// <summary>
		/// Fixed en-US culture passed to numeric conversions and to formatting in query text.
		/// Server decimals such as "1234.5" then parse the same way whatever culture the
		/// workstation uses.
		/// </summary>
		private CultureInfo _defaultCultureInfo = new CultureInfo("en-us");
		#endregion

		#region construction & destruction
		public DalvariaTicketService()
		{
		}
		#endregion

		#region private helpers
		/// <summary>
		/// Fetches an entity schema while holding _schemaLocker, so two threads on this instance
		/// never request a schema at the same time. A NullReferenceException from the API layer is
		/// reported as a connection problem. Any other exception reaches the caller unchanged.
		/// </summary>
		private EntitySchema GetEntitySchema(Api api, string path)
		{
			EntitySchema schema = null;
			lock (_schemaLocker)
			{
				try
				{
					schema = api.GetEntitySchema(path);
				}
				catch (System.NullReferenceException ex)
				{
					throw new ApplicationException("Unable to contact server, please check your Internet connection.");
				}
			}

			return schema;
		}

		/// <summary>
		/// Builds the multi-line dump only when debug logging is on, so the StringBuilder and the
		/// Join over Expand cost nothing otherwise.
		/// </summary>
		private void LogQueryDetails(ApiQuery query)
		{
			if (GenLib.Utils.Logger.DebugEnabled)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("Query.Entity=\"{0}\" \n", query.Entity.Name);
				sb.AppendFormat("     .Start=\"{0}\" \n", query.Start);
				sb.AppendFormat("     .Offset=\"{0}\" \n", query.Offset);
				sb.AppendFormat("     .Count=\"{0}\" \n", query.Count);
				sb.AppendFormat("     .Output=\"{0}\" \n", query.Output);
				sb.AppendFormat("     .Query=\"{0}\" \n", query.Query);
				sb.AppendFormat("     .Expand=\"{0}\" \n", string.Join(",", query.Expand));
				GenLib.Utils.Logger.Debug(LogSource, sb.ToString());
			}
		}

		/// <summary>
		/// Shared entry point for every entity query in this class. It logs the entity name, and
		/// the full query when debug logging is on, then runs the query. NullReferenceException
		/// becomes a connection message, and WebException becomes an ApplicationException that
		/// keeps the original as inner exception. ApiException is not caught and reaches the
		/// caller.
		/// </summary>
		private ResultSet ExecuteReader(ApiQuery query)
		{
			try
			{
				GenLib.Utils.Logger.Info(LogSource, string.Format("Query Entity: {0}", query.Entity.Name));
				LogQueryDetails(query);
				return query.ExecuteReader();
			}
			catch (System.NullReferenceException ex)
			{
				// Callers such as Login catch ApplicationException and show its message directly.
				throw new ApplicationException("Unable to contact server, please check your Internet connection.");
			}
			catch (WebException ex)
			{
				throw new ApplicationException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Builds a new Api object on every call from _user, so _user must already be set. The
		/// company field sent to the server is a date-dependent label, a backslash, then the user's
		/// company.
		/// </summary>
		private Api CreateApiWithCredentials()
		{
			int day = DateTime.Today.Day;
			int month = DateTime.Today.Month;
			// The check digit is the last decimal digit of day*100+month. For example, day 7 and
			// month 3 give 703 % 10 = 3.
			int checkDigit = (day * 100 + month) % 10;

			// The day and month are padded to two digits. The same example gives "WE07RAI033", so
			// the label changes from one calendar day to the next.
			string companyLabel = string.Format("WE{0:00}RAI{1:00}{2}", day, month, checkDigit);

			string company = _user.Company;
			return new Api(new ApiCredentials(_user.ServerUrl, companyLabel + "\\" + company, _user.UserName, _user.Password));
		}
		#endregion

		#region ITicketService Members, Site and user handling

		/// <summary>
		/// Tries an optional offline shortcut first, then a full online login that downloads and
		/// caches reference data. If the online part fails with a connection, web or API error, it
		/// falls back to offline authentication. Progress text goes to reportProgress, and every
		/// failure comes back as a LoginResult carrying a message, not as an exception.
		/// </summary>
		public LoginResult Login(User user, Action<string> reportProgress)
		{
			_user = user;
			Api api = CreateApiWithCredentials();

			Logger.Info(LogSource, string.Format("Logging in to Server: {0}", user.ServerUrl));
			Logger.Info(LogSource, string.Format("             Company: {0}", user.Company));
			Logger.Info(LogSource, string.Format("                User: {0}", user.UserName));
			Logger.Info(LogSource, string.Format("            Password: {0}", "********"));

			bool shouldUploadPrintedDockets = false;
			bool scheduledWeightEnabled = false;
			InvoiceSetting invoiceSetting = null;

			_user = user;
			// This path is taken only when the user asked to authenticate offline first and
			// matches a stored user. AuthenticateOffline already sets OfflineAuthenticatedOnly
			// when it returns true.
			if (user.OfflineAuthenticateFirst && AuthenticateOffline(user))
			{
				// Cached branches act as proof that an earlier online login stored reference data.
				// Without them the code falls through to the online login below.
				if (SessionRepository.GetBranches().Count > 0)
				{
					user.OfflineAuthenticatedOnly = true;

					// offline authenticated is ok, load data from cache
					FormTranslator.LoadDictionary(SessionRepository.GetGenericInfo<string>("Translation"));
					invoiceSetting = SessionRepository.GetInvoiceSetting();
					// The offline shortcut completes only when a cached invoice setting exists.
					// ShouldUploadPrintedDockets and ScheduledWeightEnabled are left at their
					// defaults on this path.
					if (invoiceSetting != null)
					{
						_currentSession = new Session(this, new SessionToken(string.Empty, user));
						_currentSession.InvoiceSetting = SessionRepository.GetInvoiceSetting();
						return new LoginResult(_currentSession);
					}
				}
			}

			string error = null;
			try
			{
				// Every table the loaders below index in the response must be listed here. A
				// loader that reads a table missing from this list gets a null token and throws.
				string[] standardEntities = new string[] {
					StandardEntities.SystemStandard, 
					StandardEntities.SystemBranch, 
					StandardEntities.Vendor,
					StandardEntities.VehicleClass,
					StandardEntities.ServiceCode,
					StandardEntities.ServiceType,
					StandardEntities.NoteType};

				// The site number from the installation settings scopes the returned system tables
				// to this weighbridge.
				string param = string.Format("AppName=WeighbridgeModule&SiteNum={0}&Tables={1}", Program.InstallationSettings.SiteNumber, string.Join(",", standardEntities));
				string result = api.ExecuteRaw(CustomActions.GetSystemTable, param, "GET");
				// An empty response makes ParseJson return null. The next call then throws
				// NullReferenceException, and the catch below reports it as a connection problem.
				JObject root = (JObject)ParseJson(result);

				Dictionary<string, string> systemStandardItems = GetSystemStandardItems(root);

				// The locally stored ticket number is reused unless the user is connecting to a
				// different server than last time. In that case a fresh sequence number is
				// requested.
				TicketNumber lastTicketNum = user.ServerIsDifferentFromLast ? null : SessionRepository.GetCurrentTicketNumber();

				if (lastTicketNum == null)
				{
					reportProgress("Getting Unique Sequence Number...");
					int usn;
					string res = GetNewUniqueSeqNum(out usn);
					// Success needs both an empty error text and a positive number.
					// GetNewUniqueSeqNum itself accepts 0, but 0 is rejected here.
					if (string.IsNullOrEmpty(res) && usn > 0)
					{
						if (user.ServerIsDifferentFromLast)
						{
							// The repository is cleared only after a valid sequence number
							// arrives. A failed request therefore keeps the previous server's
							// cached data.
							SessionRepository.Clear();
						}

						lastTicketNum = SessionRepository.ResetTicketNumber(usn);
					}
					else
					{
						// This return skips the offline fallback further down, so a
						// sequence-number failure always ends the login.
						return new LoginResult(string.Format("Failed to get Unique Sequence Number: {0}", res));
					}
				}
				Logger.Info(LogSource, string.Format("Current Ticket Number is: {0}", lastTicketNum));

				reportProgress("Getting branches data...");
				// Branches must be saved before GetSiteInfo runs, because GetSiteInfo looks up the
				// site's branch through SessionRepository.GetBranches.
				GetBranches(root);

				GetSiteInfo(root);

				reportProgress("Getting invoice settings...");
				invoiceSetting = GetInvoiceSetting(systemStandardItems);
				// A setting that IsValid rejects ends the login here without trying offline
				// authentication.
				if (invoiceSetting == null)
				{
					error = string.Format("Failed to get Invoice Setting.");
					return new LoginResult(error);
				}
				else if (!invoiceSetting.IsValid)
				{
					error = string.Format("Invalid Invoice Setting: {0}", invoiceSetting);
					return new LoginResult(error);
				}
				else
				{
					// Saved so that a later offline or recovery login can rebuild the session's
					// invoice setting without the server.
					SessionRepository.SaveInvoiceSetting(invoiceSetting);
				}

				// Terms codes
				LoadTermsCodes(root);

				// The terms codes (loaded just above) and the valid container types both come from
				// the system/standard table. LoadValidContainerTypes replaces the in-memory list
				// that GetContainerTypes consults later.
				LoadValidContainerTypes(systemStandardItems);

				// The loaders from here down each read one table from root and write it to a local
				// repository. They can run in any order among themselves.
				LoadVehicleClass(root);
				
				// Service info
				LoadServiceTypes(root);

				LoadNoteTypes(root);

				string inductionFormUrl = string.Empty;
				// A missing entry leaves an empty path rather than null.
				if (!systemStandardItems.TryGetValue("InductionPortal", out inductionFormUrl))
				{
					inductionFormUrl = string.Empty;
				}
				// A relative path is prefixed with the installation's server URL. For example,
				// "/induction" becomes that URL plus "/induction", and a missing entry yields the
				// bare URL.
				if (!inductionFormUrl.StartsWith("http"))
				{
					inductionFormUrl = Program.InstallationSettings.ServerUrl + inductionFormUrl;
				}
				ExtDriverManager.InductionFormUrl = inductionFormUrl;
				Logger.Info(LogSource, string.Format("DriverInductionFormUrl: {0}", ExtDriverManager.InductionFormUrl));

				string grossMassLimitValidationThreshold = string.Empty;
				// A missing key leaves the text null, and decimal.TryParse then fails and sets
				// threshold to 0. A missing or unparsable value therefore sets the gross mass
				// limit threshold to 0.
				systemStandardItems.TryGetValue("IgnoreGrossWeightValidationLimit", out grossMassLimitValidationThreshold);
				decimal threshold;
				decimal.TryParse(grossMassLimitValidationThreshold, out threshold);
				TruckManager.GrossMassLimitValidationThreshold = threshold;

				// Translations
				string translations = string.Empty;
				// A missing entry leaves translations null. LoadDictionary receives null and the
				// cache write below is skipped.
				systemStandardItems.TryGetValue("wb_translations", out translations);
				FormTranslator.LoadDictionary(translations);

				// Save translation for offline usage
				if (translations != null)
				{
					// Cached so that the offline shortcut at the top of Login can reload the same
					// translations.
					SessionRepository.SetGenericInfo("Translation", translations);
				}
				
				string saveWbDocketStr = string.Empty;
				systemStandardItems.TryGetValue("save_wb_docket", out saveWbDocketStr);
				// Only the text "YES", in any letter case, enables docket upload. Any other value,
				// or a missing entry, disables it.
				shouldUploadPrintedDockets = string.Equals(saveWbDocketStr, "YES", StringComparison.InvariantCultureIgnoreCase);
				Logger.Info(LogSource, string.Format("ShouldUploadPrintedDockets: {0}", shouldUploadPrintedDockets));

				saveWbDocketStr = string.Empty;
				systemStandardItems.TryGetValue("MaterialDelivery", out saveWbDocketStr);
				// Same rule as above, applied to the "MaterialDelivery" entry.
				scheduledWeightEnabled = string.Equals(saveWbDocketStr, "YES", StringComparison.InvariantCultureIgnoreCase);
				Logger.Info(LogSource, string.Format("scheduledWeightEnabled : {0}", scheduledWeightEnabled));
			}
			catch (System.NullReferenceException ex)
			{
				// Connection, web and API errors only record the message here. The offline
				// fallback below then decides whether the user may still log in.
				error = "Unable to contact server, please check your Internet connection.";
			}
			catch (WebException ex)
			{
				// An authorisation failure is detected from the message text. It returns at once,
				// so wrong credentials never fall back to offline login.
				if (ex.Message.Contains("Unauthorized"))
				{
					error = "Unauthorized. Please check your user name and password.";
					return new LoginResult(error);
				}

				error = ex.Message;
			}
			catch (ApiException ex)
			{
				error = ex.Message;
			}
			catch (ApplicationException ex)
			{
				// ApplicationException, including the connection message raised by GetEntitySchema
				// and ExecuteReader, also returns at once without the offline fallback.
				return new LoginResult(ex.Message);
			}

			if (!string.IsNullOrEmpty(error))
			{
				// Offline fallback: a user who logged in successfully before may work locally. The
				// data cached by that earlier login is used.
				if (AuthenticateOffline(user))
				{
					// offline authentication pass, allow user to log in locally.
					user.OfflineAuthenticatedOnly = true;
				}
				else
				{
					return new LoginResult(string.Format("Failed to login to server: {0}. \n\n(Offline authentication failed as well)", error));
				}
			}

			// Reached after a full online login or a successful offline fallback. Saving the user
			// with this timestamp is what lets AuthenticateOffline accept the same user next time.
			user.LastLoggedIn = DateTime.UtcNow;
			SessionRepository.SaveLoggedInUser(user);

			SessionToken token = new SessionToken(string.Empty, user);
			_currentSession = new Session(this, token);
			// The invoice setting is always read back from the repository. After an offline
			// fallback it is whatever an earlier login saved, which may be null.
			_currentSession.InvoiceSetting = SessionRepository.GetInvoiceSetting();
			_currentSession.ShouldUploadPrintedDockets = shouldUploadPrintedDockets;
			_currentSession.ScheduledWeightEnabled = scheduledWeightEnabled;
			return new LoginResult(_currentSession);
		}

		/// <summary>
		/// Turns system/standard rows into a key-to-description map. The key is "$id", or "code"
		/// when "$id" is blank, and rows with neither are skipped. A repeated key keeps the last
		/// row's description. For example, a row with a blank "$id", code "save_wb_docket" and
		/// description "yes" yields items["save_wb_docket"] = "yes".
		/// </summary>
		private static Dictionary<string, string> GetSystemStandardItems(JObject json)
		{
			Dictionary<string, string> items = new Dictionary<string, string>();
			foreach (JToken jo in json[StandardEntities.SystemStandard].Children())
			{
				// First try '$id' then 'code' as id
				string id = System.Convert.ToString(jo["$id"]);
				if (string.IsNullOrWhiteSpace(id))
				{
					id = System.Convert.ToString(jo["code"]);
				}

				if (!string.IsNullOrWhiteSpace(id))
				{
					items[id] = System.Convert.ToString(jo["description"]);
				}
			}

			return items;
		}

		/// <summary>
		/// Keeps only rows whose "standard" equals "terms_code" exactly (case-sensitive) and that
		/// have both an id and a code. It saves them to the repository and returns the map keyed by
		/// code.
		/// </summary>
		private static Dictionary<string, TermsCode> LoadTermsCodes(JObject json)
		{
			Dictionary<string, TermsCode> termsCodes = new Dictionary<string, TermsCode>();
			foreach (JToken jo in json[StandardEntities.SystemStandard].Children())
			{
				string id = System.Convert.ToString(jo["$id"]);
				string termsCode = System.Convert.ToString(jo["code"]);
				string standard = System.Convert.ToString(jo["standard"]);

				if (string.Equals(standard, "terms_code") && !string.IsNullOrEmpty(termsCode) && !string.IsNullOrEmpty(id))
				{
					TermsCode term = new TermsCode();
					term.Id = id;
					term.Code = termsCode;
					term.Description = System.Convert.ToString(jo["description"]);
					term.BranchId = System.Convert.ToString(jo["org"]);
					// If a terms code repeats, for example in two branches, the last row wins.
					termsCodes[termsCode] = term;
				}
			}

			// Only the de-duplicated values are saved, so a repeated code stores one TermsCode.
			SessionRepository.SaveTermsCodes(termsCodes.Values.ToList());

			return termsCodes;
		}

		/// <summary>
		/// Matches the user against every user saved by earlier logins, using User.IsSameUser. On a
		/// match it also sets OfflineAuthenticatedOnly on the passed user, which changes the
		/// caller's object.
		/// </summary>
		private bool AuthenticateOffline(User user)
		{
			List<User> users = SessionRepository.GetLoggedInUsers();
			foreach (User u in users)
			{
				if (user.IsSameUser(u))
				{
					user.OfflineAuthenticatedOnly = true;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Rebuilds a session from cached data only and does not contact the server. The
		/// docket-upload and scheduled-weight flags keep their defaults, and FillTicketData later
		/// reads InvoiceSetting from this session.
		/// </summary>
		public void StartRecovery(User user)
		{
			_user = user;
			SessionToken token = new SessionToken(string.Empty, user);
			_currentSession = new Session(this, token);
			_currentSession.InvoiceSetting = SessionRepository.GetInvoiceSetting();
		}

		/// <summary>
		/// Reads the tax code and rate from the system/standard map. A blank or missing code falls
		/// back to "Tax".
		/// </summary>
		private InvoiceSetting GetInvoiceSetting(Dictionary<string, string> items)
		{
			Logger.Info(LogSource, "Getting Invoice Setting from server...");

			InvoiceSetting setting = new InvoiceSetting();

			string taxCode = string.Empty;
			items.TryGetValue("WE_Default|TaxCode", out taxCode);
			Logger.Info(LogSource, string.Format("TaxCode:\"{0}\"", taxCode));
			setting.TaxCode = string.IsNullOrWhiteSpace(taxCode) ? "Tax" : taxCode;

			string taxRate = string.Empty;
			items.TryGetValue("WE_Default|TaxPercent", out taxRate);
			Logger.Info(LogSource, string.Format("TaxRate:\"{0}\"", taxRate));
			decimal rate;
			// The server gives a percentage, so "10" becomes 0.10. Text that does not parse leaves
			// TaxRate at whatever InvoiceSetting starts with.
			if (decimal.TryParse(taxRate, out rate))
			{
				// Convert from precentage to decimal
				setting.TaxRate = rate / 100;
			}

			Logger.Info(LogSource, string.Format("Invoice Setting: {0}", setting));
			return setting;
		}

		/// <summary>
		/// Convert.ToDecimal on a missing property (a null token) yields 0, so a vehicle class
		/// without gross, tare or capacity values is stored with zeros instead of failing.
		/// </summary>
		private void LoadVehicleClass(JObject json)
		{
			Logger.Info(LogSource, "Getting Vehicle Class...");

			List<VehicleClass> items = new List<VehicleClass>();
			foreach (JToken jo in json[StandardEntities.VehicleClass].Children())
			{
				VehicleClass vc = new VehicleClass();
				vc.Class = System.Convert.ToString(jo["class"]);
				vc.Description = System.Convert.ToString(jo["description"]);
				vc.LiftType = System.Convert.ToString(jo["LiftType"]);
				vc.GrossWeightTn = System.Convert.ToDecimal(jo["gross_wt"]);
				vc.TareWeightTn = System.Convert.ToDecimal(jo["tare_wt"]);
				vc.CapacityVolumeKL = System.Convert.ToDecimal(jo["capacity_vol"]);
				items.Add(vc);
			}

			Logger.Info(LogSource, string.Format("Vehicle Class: {0}", items.Count));
			TruckRepository.SaveVehicleClass(items);
		}

		private void LoadServiceTypes(JObject json)
		{
			Logger.Info(LogSource, "Getting Service Types...");

			List<ServiceType> items = new List<ServiceType>();
			foreach (JToken jo in json[StandardEntities.ServiceType].Children())
			{
				ServiceType item = new ServiceType();
				item.Id = System.Convert.ToString(jo["$id"]);
				item.Description = System.Convert.ToString(jo["serv_desc"]);
				// Only "out", in any letter case, maps to Out. Every other value, including
				// "move", maps to In. This mapping is narrower than GetServiceFunction.
				item.ServiceFunction = System.Convert.ToString(jo["serv_function"]).ToLower() == "out" ? TicketServiceFunction.Out : TicketServiceFunction.In;
				items.Add(item);
			}

			Logger.Info(LogSource, string.Format("Service Types: {0}", items.Count));
			SessionRepository.SaveServiceTypes(items);
		}

		private void LoadNoteTypes(JObject json)
		{
			Logger.Info(LogSource, "Getting Note Types...");

			List<NoteType> items = new List<NoteType>();
			// Convert.ToBoolean on a missing is_question property (a null token) yields false.
			foreach (JToken jo in json[StandardEntities.NoteType].Children())
			{
				NoteType item = new NoteType();
				item.Id = System.Convert.ToString(jo["$id"]);
				item.NoteTypeCode = System.Convert.ToString(jo["note_type"]);
				item.SubNoteType = System.Convert.ToString(jo["sub_note_type"]);
				item.Description = System.Convert.ToString(jo["description"]);
				item.IsQuestion = System.Convert.ToBoolean(jo["is_question"]);
				items.Add(item);
			}

			Logger.Info(LogSource, string.Format("Note Types: {0}", items.Count));
			SessionRepository.SaveNoteTypes(items);
		}

		/// <summary>
		/// Reads system/branch rows into Branch objects and saves them. A branch listed as its own
		/// parent gets parent "-1". A repeated id keeps the first row. If no branch has id "0", a
		/// placeholder titled "ROOT" is added so the saved list always contains a root entry.
		/// </summary>
		private void GetBranches(JObject json)
		{
			Logger.Info(LogSource, "Getting Branches...");

			List<Branch> items = new List<Branch>();
			foreach (JToken jo in json[StandardEntities.SystemBranch].Children())
			{
				Branch branch = new Branch();
				branch.Id = System.Convert.ToString(jo["$id"]);
				branch.ParentId = System.Convert.ToString(jo["parent_org"]);
				branch.Title = System.Convert.ToString(jo["org_title"]);
				branch.Description = System.Convert.ToString(jo["Description"]);
				branch.Type = System.Convert.ToString(jo["Type"]);

				if (branch.Id == branch.ParentId)
				{
					// Clearing the self-reference stops a branch from being its own parent when
					// the tree is built from ParentId.
					branch.ParentId = "-1";
				}

				// Linear search per row, so the cost grows with the square of the branch count.
				// That is acceptable for short branch lists.
				if (items.Find((x) => { return x.Id == branch.Id; }) == null)
				{
					items.Add(branch);
				}
			}

			Branch root = items.Find((x) => { return x.Id == "0"; });
			if (root == null)
			{
				// Create a dummy root
				root = new Branch() { Title = "ROOT" };
				items.Add(root);
			}

			SessionRepository.SaveBranches(items);
		}

		private void PrintBranchTree(Branch branch, int indent)
		{
			if (branch == null)
			{
				return;
			}

			string tabs = new string('.', indent * 2);
			Logger.Info(LogSource, string.Format("{0}{1}:{2} ({3})", tabs, branch.Id, branch.Title, branch.Description));
			foreach (Branch b in branch.Children)
			{
				PrintBranchTree(b, indent + 1);
			}
		}

		public void Logoff()
		{
		}
		#endregion

		#region helpers
		/// <summary>
		/// Parses server JSON into a JToken and returns null for an empty string. Date-like strings
		/// stay as strings, so the Shared date helpers receive the server's text unchanged. Numbers
		/// with a fraction are read as decimal, so prices and weights avoid binary floating-point
		/// rounding.
		/// </summary>
		private JToken ParseJson(string input)
		{
			if (input.Length == 0)
				return null;

			using (StringReader sr = new StringReader(input))
			{
				using (JsonTextReader jstr = new JsonTextReader(sr))
				{
					jstr.DateParseHandling = Newtonsoft.Json.DateParseHandling.None;
					jstr.FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal;
					return JToken.ReadFrom(jstr);
				}
			}
		}
		#endregion

		#region ITicketService Members
		/// <summary>
		/// Asks the server for a new sequence number. It returns null on success and an error
		/// message otherwise. usn starts at -1. int.TryParse writes 0 when the text does not parse,
		/// so a bad response leaves usn at 0 together with an error. A negative number is also
		/// reported as invalid.
		/// </summary>
		public string GetNewUniqueSeqNum(out int usn)
		{
			string error = null;

			usn = -1;
			try
			{
				GenLib.Utils.Logger.Info(LogSource, "Getting new Unique Sequence Number...");
				Api api = CreateApiWithCredentials();
				string result = api.ExecuteRaw(CustomActions.GetSequence, string.Empty, "GET");
				JObject json = (JObject)ParseJson(result);

				// An empty response makes json null, and indexing it throws
				// NullReferenceException. This method does not catch that type, so it reaches the
				// caller.
				string usnStr = System.Convert.ToString(json["UniqueSeqNum"]);
				if (!int.TryParse(usnStr, out usn) || usn < 0)
				{
					error = string.Format("Invalid UniqueSeqNum \"{0}\"", usnStr);
				}
			}
			catch (WebException ex)
			{
				error = ex.Message;
			}
			catch (ApiException ex)
			{
				error = GetDetailErrorMessage(ex);
			}
			catch (ApplicationException ex)
			{
				error = ex.Message;
			}

			if (!string.IsNullOrEmpty(error))
			{
				Logger.Error(LogSource, string.Format("Failed to get Unique Sequence Number: {0}", error));
			}
			else
			{
				Logger.Info(LogSource, string.Format("Got new Unique Sequence Number: {0}", usn));
			}

			return error;
		}
		#endregion

		#region ITicketService Members
		public Session CurrentSession
		{
			get { return _currentSession; }
		}
		#endregion

		#region ITicketService Members

		/// <summary>
		/// Loads every service code with its operation group, taken from the Service_Type column by
		/// enum name.
		/// </summary>
		public List<ServiceCode> GetServiceCodes()
		{
			Api api = CreateApiWithCredentials();

			EntitySchema codeSchema = GetEntitySchema(api, StandardEntities.ServiceCode);
			ApiQuery query = api.CreateQuery(codeSchema);
			query.Display = "serv_code,Service_Type,description";

			ResultSet reader = ExecuteReader(query);
			List<ServiceCode> codes = new List<ServiceCode>();

			while (reader.Next())
			{
				ServiceCode code = new ServiceCode();
				code.Id = System.Convert.ToString(reader["$id"]);
				code.Description = System.Convert.ToString(reader["description"]);
				string service_Type = System.Convert.ToString(reader["Service_Type"]);
				OperationGroup opType = OperationGroup.Bulk;
				Enum.TryParse<OperationGroup>(service_Type, out opType);
				code.OperationGroup = opType;
				codes.Add(code);
			}

			return codes;
		}

		/// <summary>
		/// Loads all container types, then refreshes the valid-container list with a separate
		/// server call and flags each item's IsValid from it.
		/// </summary>
		public List<ContainerType> GetContainerTypes()
		{
			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.Containter);
			ApiQuery query = api.CreateQuery(schema);
			query.Display = "container_type,description,serv_code,tare_weight,contwt_uom,size";

			ResultSet reader = ExecuteReader(query);
			List<ContainerType> codes = new List<ContainerType>();

			while (reader.Next())
			{
				ContainerType item = new ContainerType();
				item.Id = System.Convert.ToString(reader["$id"]);
				item.Code = System.Convert.ToString(reader["container_type"]);
				item.Description = System.Convert.ToString(reader["description"]);
				item.ServiceCodes = System.Convert.ToString(reader["serv_code"]);
				item.TareWeight = System.Convert.ToDecimal(reader["tare_weight"]);
				item.TareWeightUom = System.Convert.ToString(reader["contwt_uom"]);
				item.VolumeM3 = System.Convert.ToDecimal(reader["size"]);
				// A negative size from the server is stored as 0 m3.
				if (item.VolumeM3 < 0)
				{
					item.VolumeM3 = 0;
				}
				codes.Add(item);
			}

			// Load valid container types from system/standard 'ValidContainerTypes' if exists
			GetValidContainerTypes();
			if (_validContainerTypes.Count > 0)
			{
				foreach (ContainerType item in codes)
				{
					item.IsValid = _validContainerTypes.Contains(item.Code);
				}
			}

			return codes;
		}

		/// <summary>
		/// Replaces _validContainerTypes with the comma-separated codes from the
		/// "ValidContainerTypes" entry. Empty entries are dropped and the rest are compared as
		/// written, so "A, B" yields "A" and " B". A missing or empty entry leaves the list empty,
		/// which disables filtering.
		/// </summary>
		private void LoadValidContainerTypes(Dictionary<string, string> items)
		{
			// 'ValidContainerTypes'
			_validContainerTypes.Clear();
			string validContainers;
			items.TryGetValue("ValidContainerTypes", out validContainers);

			if (!string.IsNullOrEmpty(validContainers))
			{
				string[] strs = validContainers.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				_validContainerTypes = strs.ToList<string>();
			}
		}

		/// <summary>
		/// Fetches only the system/standard table and reloads the valid container types from it.
		/// Web, API and application errors are logged and swallowed, so the caller carries on with
		/// the previous list.
		/// </summary>
		private void GetValidContainerTypes()
		{
			string error = string.Empty;
			try
			{
				GenLib.Utils.Logger.Info(LogSource, "Getting Valid Container Types...");
				Api api = CreateApiWithCredentials();
				// Unlike Login, this request sends no AppName or SiteNum.
				string param = string.Format("Tables={0}", Uri.EscapeUriString(StandardEntities.SystemStandard));
				string result = api.ExecuteRaw(CustomActions.GetSystemTable, param, "GET");
				JObject json = (JObject)ParseJson(result);

				// Data in System/Standard ('ValidContainerTypes')
				Dictionary<string, string> items = GetSystemStandardItems(json);
				LoadValidContainerTypes(items);
			}
			catch (WebException ex)
			{
				error = ex.Message;
			}
			catch (ApiException ex)
			{
				error = GetDetailErrorMessage(ex);
			}
			catch (ApplicationException ex)
			{
				error = ex.Message;
			}

			if (!string.IsNullOrEmpty(error))
			{
				Logger.Error(LogSource, string.Format("Failed to get Valid Container Types: {0}", error));
			}

		}

		/// <summary>
		/// Rows without an "$id" are skipped. The instruction direction goes through
		/// GetServiceFunction, so an unrecognised direction becomes In.
		/// </summary>
		public List<WasteType> GetWasteTypes()
		{
			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.WasteType);
			ApiQuery query = api.CreateQuery(schema);
			query.Display = "waste_type,waste_description,special_instructions,InstructionsServFunc,Active,waste_id_required,questions";

			ResultSet reader = ExecuteReader(query);
			List<WasteType> items = new List<WasteType>();

			while (reader.Next())
			{
				WasteType item = new WasteType();
				item.Id = System.Convert.ToString(reader["$id"]);

				if (!string.IsNullOrWhiteSpace(item.Id))
				{
					item.Code = System.Convert.ToString(reader["waste_type"]);
					item.Active = System.Convert.ToBoolean(reader["Active"]);
					item.Description = System.Convert.ToString(reader["waste_description"]);
					item.SpecialInstructions = System.Convert.ToString(reader["special_instructions"]);
					item.WasteIdRequired = System.Convert.ToBoolean(reader["waste_id_required"]);
					item.InstructionServiceFunction = this.GetServiceFunction(System.Convert.ToString(reader["InstructionsServFunc"]));
					item.Questions = System.Convert.ToString(reader["questions"]);
					items.Add(item);
				}
			}

			return items;
		}

		/// <summary>
		/// Downloads the full suburb list through a custom action and sorts it by name with
		/// CompareSuburbsByName.
		/// </summary>
		public List<Suburb> GetSuburbs()
		{
			List<Suburb> suburbs = new List<Suburb>();

			Api api = CreateApiWithCredentials();
			string result = api.ExecuteRaw(CustomActions.GetSuburb, string.Empty, "GET");
			JObject json = (JObject)ParseJson(result);

			foreach (JToken jo in JArray.FromObject(json["Suburb"]))
			{
				Suburb suburb = new Suburb();
				suburb.Id = System.Convert.ToString(jo["$id"]);
				suburb.Name = System.Convert.ToString(jo["suburb_name"]);
				suburb.State = System.Convert.ToString(jo["state"]);
				suburb.PostCode = System.Convert.ToString(jo["postcode"]);
				suburbs.Add(suburb);
			}

			suburbs.Sort(CompareSuburbsByName);

			Logger.Info(LogSource, string.Format("Downloaded {0} suburbs from server.", suburbs.Count));
			return suburbs;
		}

		/// <summary>
		/// Uses string.CompareTo, which compares with the current culture's rules.
		/// </summary>
		private static int CompareSuburbsByName(Suburb a, Suburb b)
		{
			return a.Name.CompareTo(b.Name);
		}

		private static bool IsEffective(DateTime? date)
		{
			return !date.HasValue || date.Value <= DateTime.Today;
		}

		/// <summary>
		/// Downloads this site's price rows. Any exception while reading stops the loop; it is
		/// logged, and the rows already built are still returned. A failure therefore yields a
		/// partial or empty list, never an exception.
		/// </summary>
		public List<BillingInfo> GetPrices()
		{
			List<BillingInfo> prices = new List<BillingInfo>();

			string error = string.Empty;

			try
			{
				Logger.Info(LogSource, "Getting price info...");
				Api api = CreateApiWithCredentials();
				string param = string.Format("SiteNo={0}", Program.InstallationSettings.SiteNumber);
				string result = api.ExecuteRaw(CustomActions.GetWeighbridgePrices, param, "GET");
				JObject json = (JObject)ParseJson(result);

				foreach (JToken jo in JArray.FromObject(json["WeighBridgePrices"]))
				{
					BillingInfo info = new BillingInfo();
					info.IdFromServer = System.Convert.ToString(jo["ID"]);
					info.CustomerNumber = System.Convert.ToDecimal(jo["CustomerNo"]);
					info.CustomerClass = System.Convert.ToString(jo["CustomerClass"]).Trim();
					info.FacilityNumber = System.Convert.ToString(jo["FacilityNumber"]).Trim();
					info.ContractNumber = System.Convert.ToString(jo["ContractNumber"]).Trim();
					info.Subcontractor = System.Convert.ToString(jo["Subcontractor"]).Trim();
					// A PO value of "REQUIRED" (trimmed, in any letter case) means the customer
					// must supply a PO, and no PO number is stored. Any other value is stored as
					// the PO number in upper case.
					string po = System.Convert.ToString(jo["PO"]).Trim().ToUpper();
					if (po == "REQUIRED")
					{
						info.PurchaseOrderRequired = true;
						info.PurchaseOrder = string.Empty;
					}
					else
					{
						info.PurchaseOrderRequired = false;
						info.PurchaseOrder = po;
					}

					// Picks where the price applies: a non-zero customer number means Customer.
					// Otherwise a class that is neither blank nor "*" means CustomerClass, and
					// everything else means ScaleSite. For example, CustomerNo 0 with class "*"
					// gives ScaleSite.
					if (info.CustomerNumber != 0)
					{
						info.Source = BillingInfoSource.Customer;
					}
					else if (!string.IsNullOrEmpty(info.CustomerClass) && info.CustomerClass != "*")
					{
						info.Source = BillingInfoSource.CustomerClass;
					}
					else
					{
						info.Source = BillingInfoSource.ScaleSite;
					}

					string jobType = System.Convert.ToString(jo["JobType"]).Trim();
					// "Account" and "Cod", in any letter case, select those job types. Any other
					// text, including blank, means the price applies to all job types.
					if (string.Equals(jobType, "Account", StringComparison.InvariantCultureIgnoreCase))
					{
						info.JobType = BillingInfoJobType.Account;
					}
					else if (string.Equals(jobType, "Cod", StringComparison.InvariantCultureIgnoreCase))
					{
						info.JobType = BillingInfoJobType.Cod;
					}
					else
					{
						info.JobType = BillingInfoJobType.All;
					}

					info.SiteNumber = System.Convert.ToString(jo["SiteNo"]);
					info.ContainerType = System.Convert.ToString(jo["ContainerType"]);
					info.WasteType = System.Convert.ToString(jo["WasteType"]);
					info.ServiceType = System.Convert.ToString(jo["ServiceType"]);
					info.PriceCode = System.Convert.ToString(jo["PriceCode"]);
					info.HaulerNumber = System.Convert.ToDecimal(jo["HaulerNumber"], _defaultCultureInfo);
					info.ServiceFunction = this.GetServiceFunction(System.Convert.ToString(jo["Direction"]));
					info.MinPrice = System.Convert.ToDecimal(jo["MinPrice"]);
					info.MaxPrice = System.Convert.ToDecimal(jo["MaxPrice"]);
					info.MinWeight = System.Convert.ToDecimal(jo["MinWeight"]);
					info.BillingUnit = System.Convert.ToString(jo["BillingUnit"]);

					// The tier rates and quantity limits are parsed with en-US rules, so "12.5"
					// reads as twelve and a half on every workstation.
					info.BillingRate1 = System.Convert.ToDecimal(jo["Price"], _defaultCultureInfo);
					info.MinQty = System.Convert.ToDecimal(jo["MinQty1"], _defaultCultureInfo);
					info.MaxQty1 = System.Convert.ToDecimal(jo["MaxQty1"], _defaultCultureInfo);
					info.MaxQty2 = System.Convert.ToDecimal(jo["MaxQty2"], _defaultCultureInfo);
					info.MaxQty3 = System.Convert.ToDecimal(jo["MaxQty3"], _defaultCultureInfo);
					info.BillingRate2 = System.Convert.ToDecimal(jo["PriceTier2"], _defaultCultureInfo);
					info.BillingRate3 = System.Convert.ToDecimal(jo["PriceTier3"], _defaultCultureInfo);
					// Start and end dates are stored as sortable strings, so they compare
					// correctly as text.
					info.StartDate = Shared.GetSortableDateString(Shared.GetSQLCompatibleDateTimeLocal(jo["StartDate"]));
					info.EndDate = Shared.GetSortableDateString(Shared.GetSQLCompatibleDateTimeLocal(jo["EndDate"]));
					info.AllowManualOverride = System.Convert.ToBoolean(jo["ManualPrice"]);
					info.ServiceID = System.Convert.ToString(jo["ServiceID"]);
					info.QuantityOrdered = System.Convert.ToDecimal(jo["qty_scheduled"], _defaultCultureInfo);
					info.QuantityDelivered = System.Convert.ToDecimal(jo["qty_delivered"], _defaultCultureInfo);

					info.SwingRateEnabled = System.Convert.ToBoolean(jo["SwingRateSetup"]);
					info.SwingDensity = System.Convert.ToDecimal(jo["SwingDensity"], _defaultCultureInfo);
					info.SwingRatePerM3 = System.Convert.ToDecimal(jo["SwingRate"], _defaultCultureInfo);
					info.SwingRateExcessPerTonne = System.Convert.ToDecimal(jo["SwingRateExcess"], _defaultCultureInfo);
					info.AltServRef1 = System.Convert.ToString(jo["AltServRef1"]);
					info.AltServRef2 = System.Convert.ToString(jo["AltServRef2"]);

					prices.Add(info);
				}

				Logger.Info(LogSource, string.Format("Downloaded {0} Prices items.", prices.Count));
			}
			catch (WebException ex)
			{
				error = ex.Message;
			}
			catch (ApiException ex)
			{
				error = GetDetailErrorMessage(ex);
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}

			if (!string.IsNullOrEmpty(error))
			{
				Logger.Error(LogSource, string.Format("Failed to get Prices: {0}", error));
			}

			return prices;
		}

		/// <summary>
		/// Reads qty_delivered for one customer service by its $id. It returns -1 when no row
		/// matches, which callers can tell apart from a genuine 0.
		/// </summary>
		public decimal GetQuantityDelivered(string serviceId)
		{
			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.CustomerService);
			ApiQuery query = api.CreateQuery(schema);
			query.Query = string.Format("$id='{0}'", GetEscapedString(serviceId));
			query.Expand.Add("qty_delivered");
			query.Display = "qty_delivered";
			query.Output = OutputFormat.Json;

			ResultSet reader = ExecuteReader(query);
			if (reader.Next())
			{
				return System.Convert.ToDecimal(reader["qty_delivered"]);
			}

			return -1;
		}

		/// <summary>
		/// Maps direction text from the server to a service function, ignoring letter case.
		/// "in"/"inbound" give In, "out"/"outbound" give Out, "move" gives Move, and
		/// "int"/"internal" give Internal. Any other text also gives In. A null argument throws, so
		/// callers pass Convert.ToString results.
		/// </summary>
		private TicketServiceFunction GetServiceFunction(string s)
		{
			switch (s.ToLower())
			{
				case "in":
				case "inbound":
					return TicketServiceFunction.In;
				case "out":
				case "outbound":
					return TicketServiceFunction.Out;
				case "move":
					return TicketServiceFunction.Move;
				case "int":
				case "internal":
					return TicketServiceFunction.Internal;
				default:
					return TicketServiceFunction.In;
			}
		}

		/// <summary>
		/// Maps the vendor classification text, ignoring letter case. Null, empty or unknown text
		/// gives Unknown.
		/// </summary>
		private VendorClassification GetVendorClassification(string c)
		{
			if (string.IsNullOrEmpty(c))
			{
				return VendorClassification.Unknown;
			}

			c = c.ToUpper();
			if (c == "TIPSITE")
			{
				return VendorClassification.TipSite;
			}
			else if (c == "SUBLOC")
			{
				return VendorClassification.SubLocation;
			}
			else if (c == "HAULER")
			{
				return VendorClassification.Hauler;
			}
			else if (c == "DEPOT")
			{
				return VendorClassification.Depot;
			}
			else if (c == "FUEL")
			{
				return VendorClassification.FuelStation;
			}

			return VendorClassification.Unknown;
		}

		/// <summary>
		/// Queries all vendors ordered by name and maps each row the same way GetSiteInfo maps the
		/// login JSON.
		/// </summary>
		public List<Vendor> GetVendors()
		{
			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.Vendor);
			ApiQuery query = api.CreateQuery(schema);
			query.Order.Add(new QueryOrder("name"));
			query.Display = "vendor_no,name,classification,subloc_mandatory,org,BranchList";

			ResultSet reader = ExecuteReader(query);
			List<Vendor> items = new List<Vendor>();

			while (reader.Next())
			{
				Vendor info = new Vendor();
				info.Id = System.Convert.ToString(reader["$id"]);
				info.VendorNumber = System.Convert.ToDecimal(reader["vendor_no"], _defaultCultureInfo);
				info.Name = System.Convert.ToString(reader["name"]);
				info.SubLocationMandatory = System.Convert.ToBoolean(reader["subloc_mandatory"]);
				info.SiteBranchId = System.Convert.ToString(reader["org"]);
				info.Classification = GetVendorClassification(System.Convert.ToString(reader["classification"]));
				items.Add(info);
			}

			return items;
		}

		/// <summary>
		/// Maps the vendor rows from the login response and saves them. When a vendor number
		/// matches this installation's site number, it also stores the site name, branch id and
		/// branch label in the installation settings and saves them.
		/// </summary>
		private List<Vendor> GetSiteInfo(JObject json)
		{
			Logger.Info(LogSource, "Loading site information...");

			List<Vendor> items = new List<Vendor>();
			foreach (JToken jo in json[StandardEntities.Vendor].Children())
			{
				Vendor item = new Vendor();
				item.Id = System.Convert.ToString(jo["$id"]);
				item.VendorNumber = System.Convert.ToDecimal(jo["vendor_no"], _defaultCultureInfo);
				item.Name = System.Convert.ToString(jo["name"]);
				item.SubLocationMandatory = System.Convert.ToBoolean(jo["subloc_mandatory"]);
				item.SiteBranchId = System.Convert.ToString(jo["org"]);
				item.Classification = GetVendorClassification(System.Convert.ToString(jo["classification"]));
				items.Add(item);


				// The vendor number is formatted with "0.0##" before it is compared with the
				// configured site number. So 12 becomes "12.0", 12.5 stays "12.5", and 12.345
				// stays "12.345", and the setting must use that same form to match.
				if (item.VendorNumber.ToString("0.0##") == Program.InstallationSettings.SiteNumber)
				{
					Program.InstallationSettings.ScaleSiteName = item.Name;

					// Save the branch id for site
					Program.InstallationSettings.SiteBranchId = item.SiteBranchId;

					// Save the branch title & description for site
					Branch siteBranch = SessionRepository.GetBranches().Find((x) => { return x.Id == item.SiteBranchId; });
					// Branches are read from the repository, so GetBranches must have saved them
					// earlier in Login. The label is "Title - Description", or "Unknown branch"
					// when the id is not found.
					Program.InstallationSettings.SiteBranchName = siteBranch != null ? siteBranch.Title + " - " + siteBranch.Description : "Unknown branch";

					Program.SaveSettings();
				}

				
			}

			SessionRepository.SaveVendors(items);
			return items;
		}

		/// <summary>
		/// The query text "1=1" places no condition, so every vendor disposal rate is returned.
		/// </summary>
		public List<VendorDisposalRate> GetVendorDisposalRates()
		{
			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.VendorDisposalRate);
			ApiQuery query = api.CreateQuery(schema);
			query.Query = "1=1";

			ResultSet reader = ExecuteReader(query);
			List<VendorDisposalRate> items = new List<VendorDisposalRate>();

			while (reader.Next())
			{
				VendorDisposalRate info = new VendorDisposalRate();
				info.Id = System.Convert.ToString(reader["$id"]);
				info.VendorNumber = System.Convert.ToDecimal(reader["vendor_no"], _defaultCultureInfo);
				info.WasteType = System.Convert.ToString(reader["waste_type"]);

				items.Add(info);
			}

			return items;
		}
		#endregion

		#region ITicketService Members

		/// <summary>
		/// Copies one customer row into the given Customer. It resolves the branch title, decides
		/// MyBranch, and maps the PO, payment method and status codes to model values.
		/// </summary>
		private void FillCustomerData(Customer customer, ResultSet data)
		{
			customer.CustomerNumber = System.Convert.ToDecimal(data["cust_number"], _defaultCultureInfo);
			customer.Name = System.Convert.ToString(data["name"]);
			customer.AddressLine1 = System.Convert.ToString(data["address_1"]);
			customer.AddressLine2 = System.Convert.ToString(data["address_2"]);
			customer.Suburb = System.Convert.ToString(data["county"]);
			customer.City = System.Convert.ToString(data["city"]);
			customer.State = System.Convert.ToString(data["state"]);
			customer.PostalCode = System.Convert.ToString(data["zip"]);
			customer.BranchId = System.Convert.ToString(data["branch"]);

			// Branch title
			string branchTitle = string.Empty;
			if (!string.IsNullOrEmpty(customer.BranchId))
			{
				// Loaded once and reused by every later customer row in this instance.
				if (m_allBranches == null)
				{
					m_allBranches = SessionRepository.GetBranches();
				}

				Branch siteBranch = m_allBranches.Find((e) => { return e.Id == customer.BranchId; });
				if (siteBranch != null)
				{
					branchTitle = siteBranch.Title;
				}
			}

			customer.BranchTitle = branchTitle;

			string myBranchId = Program.InstallationSettings.SiteBranchId;
			// A customer counts as local when this site has no branch (blank or "0"), when the
			// customer has no branch (blank or "0"), or when the two branches are equal. For
			// example, site branch "5" with customer branch "0" gives true, and with customer
			// branch "7" gives false.
			customer.MyBranch = string.IsNullOrWhiteSpace(myBranchId) ||
													myBranchId == "0" ||
													string.IsNullOrEmpty(customer.BranchId) ||
													customer.BranchId == "0" ||
													(customer.BranchId == myBranchId);

			// Same "REQUIRED" convention as the price rows: the flag is set and the number is
			// cleared. Any other value becomes the PO number in upper case.
			string po = System.Convert.ToString(data["po_no"]).Trim().ToUpper();
			if (po == "REQUIRED")
			{
				customer.PurchaseOrderRequired = true;
				customer.PurchaseOrderNum = string.Empty;
			}
			else
			{
				customer.PurchaseOrderRequired = false;
				customer.PurchaseOrderNum = po;
			}

			string cm = System.Convert.ToString(data["cash_method"]);
			// The names are compared ignoring letter case. Anything not listed, including blank,
			// falls through to MFT.
			if (cm.Equals("Adjustment", StringComparison.InvariantCultureIgnoreCase))
			{
				customer.PaymentMethod = CustomerPaymentMethod.Adjustment;
			}
			else if (cm.Equals("Amex", StringComparison.InvariantCultureIgnoreCase))
			{
				customer.PaymentMethod = CustomerPaymentMethod.Amex;
			}
			else if (cm.Equals("Cash", StringComparison.InvariantCultureIgnoreCase))
			{
				customer.PaymentMethod = CustomerPaymentMethod.Cash;
			}
			else if (cm.Equals("Cheque", StringComparison.InvariantCultureIgnoreCase))
			{
				customer.PaymentMethod = CustomerPaymentMethod.Cheque;
			}
			else if (cm.Equals("CPA", StringComparison.InvariantCultureIgnoreCase))
			{
				customer.PaymentMethod = CustomerPaymentMethod.CPA;
			}
			else if (cm.Equals("Credit Card", StringComparison.InvariantCultureIgnoreCase))
			{
				customer.PaymentMethod = CustomerPaymentMethod.CreditCard;
			}
			else if (cm.Equals("DD", StringComparison.InvariantCultureIgnoreCase))
			{
				customer.PaymentMethod = CustomerPaymentMethod.DirectDebit;
			}
			else if (cm.Equals("EFT", StringComparison.InvariantCultureIgnoreCase))
			{
				customer.PaymentMethod = CustomerPaymentMethod.EFT;
			}
			else if (cm.Equals("VISA", StringComparison.InvariantCultureIgnoreCase))
			{
				customer.PaymentMethod = CustomerPaymentMethod.VISA;
			}
			else
			{
				customer.PaymentMethod = CustomerPaymentMethod.MFT;
			}

			customer.CreditLimit = System.Convert.ToDecimal(data["credit_limit"]);

			string status = System.Convert.ToString(data["cut_off_swt"]);
			// A blank switch means Active, and C, L, N and T (any letter case) map to their
			// statuses. Any other letter leaves Status at whatever the Customer object already
			// holds.
			if (string.IsNullOrWhiteSpace(status))
			{
				// No cutt off switch on this customer.
				customer.Status = CustomerStatus.Active;
			}
			else if (string.Equals(status, "C", StringComparison.OrdinalIgnoreCase))
			{
				customer.Status = CustomerStatus.CreditHold;
			}
			else if (string.Equals(status, "L", StringComparison.OrdinalIgnoreCase))
			{
				customer.Status = CustomerStatus.Legal;
			}
			else if (string.Equals(status, "N", StringComparison.OrdinalIgnoreCase))
			{
				customer.Status = CustomerStatus.NonCustomer;
			}
			else if (string.Equals(status, "T", StringComparison.OrdinalIgnoreCase))
			{
				customer.Status = CustomerStatus.Terminated;
			}

			customer.Class = System.Convert.ToString(data["customer_class"]);

			customer.CreatedTime = Shared.GetSQLCompatibleDateTimeLocal(data["create_timestamp"]);
			customer.LastUpdatedTime = Shared.GetSQLCompatibleDateTimeLocal(data["update_timestamp"]);

			customer.PriceHidden = System.Convert.ToBoolean(data["hide_wb_prices"]);

			customer.TermsCode = System.Convert.ToString(data["terms_code"]);
		}

		/// <summary>
		/// The column list for customer queries. It must include every column FillCustomerData
		/// reads.
		/// </summary>
		private static string CustomerQueryDisplayFilter
		{
			get { return "cust_number,branch,name,address_1,address_2,county,city,state,zip,cash_method,cut_off_swt,create_timestamp,update_timestamp,po_no,credit_limit,customer_class,hide_wb_prices,terms_code"; }
		}

		/// <summary>
		/// Builds a branch clause that starts with " AND ", so it can only be appended to a
		/// non-empty filter. It returns an empty string when this site has no branch or has branch
		/// "0". For site branch "5" it yields " AND (branch=null OR branch='0' OR branch='5')",
		/// which still includes customers that belong to no branch.
		/// </summary>
		private string GetFilterByBranchQuery(string branchFieldName = "branch")
		{
			string branchId = Program.InstallationSettings.SiteBranchId;
			if (string.IsNullOrEmpty(branchId) || branchId == "0")
			{
				return string.Empty;
			}

			return string.Format(" AND ({0}=null OR {0}='0' OR {0}='{1}')", branchFieldName, Program.InstallationSettings.SiteBranchId);
		}

		/// <summary>
		/// Returns one page of customers, optionally only those created or changed after
		/// updatedAfter, and reports through hasMore whether the server has further rows. offset
		/// must be 0 or more and count from 1 to 1000; anything else throws
		/// ArgumentOutOfRangeException before any server call.
		/// </summary>
		public List<Customer> GetCustomers(DateTime updatedAfter, int offset, int count, out bool hasMore)
		{
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (count <= 0 || count > 1000)
			{
				// Note: DalvariaWebApi has a 4000 rows hard limitation :(
				throw new ArgumentOutOfRangeException("count");
			}

			Logger.Info(LogSource, string.Format("GetCustomers: updatedAfter={0}, branchId=\"{1}\", offset={2}, count={3}", updatedAfter, Program.InstallationSettings.SiteBranchId, offset, count));
			List<Customer> items = new List<Customer>();

			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.Customer);
			ApiQuery query = api.CreateQuery(schema);
			string filter = string.Empty;
			// The base condition excludes customer number 0, so every later clause can be appended
			// with " AND ".
			filter = "cust_number!=0";
			// DateTime.MinValue means a full download. Any later value adds a filter on the create
			// or update timestamp in the sortable "yyyy-MM-ddTHH:mm:ss" form.
			if (updatedAfter > DateTime.MinValue)
			{
				filter += string.Format(" AND (create_timestamp > '{0}' OR update_timestamp > '{0}')", updatedAfter.ToString("s"));
			}

			if (Program.Settings.FilterCustomersBySiteBranch)
			{
				filter += GetFilterByBranchQuery();
			}

			query.Query = filter;
			// Sorting by update, then create timestamp, gives offset paging the same row order
			// from one call to the next.
			query.Order.Add(new QueryOrder("update_timestamp"));
			query.Order.Add(new QueryOrder("create_timestamp"));
			query.Output = OutputFormat.Bravobex;

			query.Offset = offset;
			query.Count = count;

			query.Display = CustomerQueryDisplayFilter;

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				Customer customer = new Customer();
				FillCustomerData(customer, reader);
				items.Add(customer);
			}

			hasMore = reader.HasMore;

			string first = items.Count > 0 ? items[0].CustomerNumber.ToString() : "N/A";
			string last = items.Count > 0 ? items[items.Count - 1].CustomerNumber.ToString() : "N/A";
			Logger.Info(LogSource, string.Format("GetCustomers: found {0} customers ({1} ... {2}), hasMore={3}", items.Count, first, last, hasMore));

			return items;
		}

		/// <summary>
		/// Fetches the credit limit and outstanding amount for one customer and saves the customer
		/// locally. A null customer or a number of 0 or less does nothing. Failures are swallowed,
		/// so the caller gets no signal, and the customer may keep its old values or only the
		/// credit limit may change.
		/// </summary>
		public void GetCustomerCreditInfo(Customer customer)
		{
			if (customer == null || customer.CustomerNumber <= 0)
			{
				return;
			}

			string error = string.Empty;

			try
			{
				Api api = CreateApiWithCredentials();
				string param = string.Format("CustomerNum={0}", customer.CustomerNumber);
				string result = api.ExecuteRaw(CustomActions.GetOutstandingCredit, param, "GET");
				JObject json = (JObject)ParseJson(result);
				customer.CreditLimit = System.Convert.ToDecimal(json["credit_limit"]);
				customer.CreditOutstanding = System.Convert.ToDecimal(json["OutStandingAmount"]);

				CustomerRepository.SaveCustomer(customer);
			}
			catch (FormatException e)
			{
				error = e.Message;
			}
			catch (WebException ex)
			{
				error = ex.Message;
			}
			catch (ApiException ex)
			{
				GetDetailErrorMessage(ex);
			}
			catch (ApplicationException ex)
			{
				error = ex.Message;
			}
		}

		/// <summary>
		/// Runs a customer query with the given condition, adds the branch clause when the setting
		/// asks for it, and maps every row. The condition must not be empty, because the branch
		/// clause begins with " AND ".
		/// </summary>
		private List<Customer> QueryCustomers(string filter)
		{
			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.Customer);
			ApiQuery query = api.CreateQuery(schema);
			if (Program.Settings.FilterCustomersBySiteBranch)
			{
				filter += GetFilterByBranchQuery();
			}

			query.Query = filter;
			query.Output = OutputFormat.Bravobex;
			query.Display = CustomerQueryDisplayFilter;

			List<Customer> items = new List<Customer>();
			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				Customer customer = new Customer();
				FillCustomerData(customer, reader);
				items.Add(customer);
			}

			Logger.Info(LogSource, string.Format("FindCustomers: \"{0}\" returns {1} customers.", filter, items.Count));
			return items;
		}

		/// <summary>
		/// Formats the number with en-US rules, so 1234.5 is sent as "1234.5". It returns the first
		/// match, or null when there is none.
		/// </summary>
		public Customer GetCustomer(decimal custNumber)
		{
			return QueryCustomers(string.Format(_defaultCultureInfo, "cust_number={0}", custNumber)).FirstOrDefault();
		}

		public List<Customer> FindCustomers(decimal custNum, string name, string addr)
		{
			// Every given criterion must match; the address text may be in any address field.
			List<string> conditions = new List<string>();
			// A criterion of 0 or blank is left out. If every criterion is left out, an empty list
			// is returned without a server call, so empty search boxes never download every
			// customer.
			if (custNum != 0)
			{
				conditions.Add(string.Format(_defaultCultureInfo, "cust_number={0}", custNum));
			}

			if (!string.IsNullOrWhiteSpace(name))
			{
				// The text is escaped and wrapped in % on both sides, so "smi" matches any name
				// containing "smi".
				conditions.Add(string.Format("name LIKE '%{0}%'", GetEscapedString(name)));
			}

			if (!string.IsNullOrWhiteSpace(addr))
			{
				string a = GetEscapedString(addr);
				conditions.Add(string.Format("(address_1 LIKE '%{0}%' OR address_2 LIKE '%{0}%' OR county LIKE '%{0}%' OR city LIKE '%{0}%' OR state LIKE '%{0}%' OR zip LIKE '%{0}%')", a));
			}

			if (conditions.Count == 0)
			{
				return new List<Customer>();
			}

			return QueryCustomers(string.Join(" AND ", conditions));
		}

		/// <summary>
		/// Looks up several customers in one query as "cust_number IN (a,b,...)" with en-US
		/// formatting. A null or empty list returns an empty list without calling the server.
		/// </summary>
		public List<Customer> FindCustomers(IList<decimal> custNum)
		{
			if (custNum == null || custNum.Count == 0)
			{
				return new List<Customer>();
			}

			return QueryCustomers(string.Format("cust_number IN ({0})", string.Join(",", custNum.Select(x => x.ToString(_defaultCultureInfo)))));
		}

		/// <summary>
		/// Fetches one ticket by its server id, including images. It returns the first row that
		/// FillTicketData accepts; rows with an unknown status are skipped, and null is returned
		/// when nothing is accepted.
		/// </summary>
		public Ticket GetTicketDetail(string ticketId)
		{
			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.TicketMaster);
			ApiQuery query = api.CreateQuery(schema);
			query.Query = string.Format("$id='{0}'", GetEscapedString(ticketId));
			query.Display = TicketQueryDisplayFilter;
			query.Output = OutputFormat.Json;
			query.Expand.Add("images");

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				Ticket ticket = new Ticket();
				if (FillTicketData(ticket, reader))
				{
					ticket.AppendLog(LogType.Info, "Downloaded from server.");
					return ticket;
				}
			}

			return null;
		}

		/// <summary>
		/// Copies a ticket row into the model. It returns false, and callers drop the ticket, when
		/// the status code is unknown; by then many fields are already set on that discarded
		/// object. Gross and tare are assigned to weight-in or weight-out by direction. The method
		/// ends by filling trailer weights, because that step uses the weights set here.
		/// </summary>
		private bool FillTicketData(WeighbridgeModule.Model.Ticket ticket, ResultSet reader)
		{
			ticket.IdFromServer = (string)reader["$id"];

			ticket.TruckNumber = System.Convert.ToString(reader["hauler_truck_no"]);

			ticket.ExtDriverId = System.Convert.ToInt32(reader["ext_driver_id"]);

			ticket.ContainerType = System.Convert.ToString(reader["hauler_container_type"]);

			ticket.HaulerNumber = System.Convert.ToDecimal(reader["hauler_number"]);
			ticket.WasteType = System.Convert.ToString(reader["waste_type"]);
			ticket.WasteTypeQuestionsAnswers = System.Convert.ToString(reader["questions_answers"]);
			ticket.SubLocationId = System.Convert.ToString(reader["tip_sub_loc_no"]);
			ticket.Comment = GenLib.Utils.TextHelper.ConvertLineBreaksToWindows(System.Convert.ToString(reader["comment"]));
			ticket.SiteNumber = System.Convert.ToString(reader["site_number"]);
			ticket.TicketNumber = System.Convert.ToString(reader["ticket_number"]);
			ticket.MasterTicketNumber = System.Convert.ToString(reader["MasterTicketNumber"]);

			// The generation time is built from the separate date and time-of-day columns.
			ticket.GenerationTime = Shared.GetSQLCompatibleDateTimeLocal(reader["ticket_date"], reader["create_time"]);

			ticket.UpdateTimeForDisplayUtc = Shared.GetSQLCompatibleDateTimeUtc(reader["update_time"]);
			ticket.UpdateTimeStamp = Shared.GetSQLCompatibleDateTimeLocal(reader["update_timestamp"]);
			ticket.ServiceFunction = GetServiceFunction(System.Convert.ToString(reader["serv_function"]));
			ticket.WasteId = System.Convert.ToString(reader["waste_id"]);

			ticket.LicenseType = System.Convert.ToString(reader["license_type"]);
			ticket.InvoiceNumber = System.Convert.ToString(reader["invoice_no"]);
			ticket.InvoiceDate = Shared.GetSQLCompatibleDateTimeLocal(reader["invoice_date"]);
			ticket.PrintPreviewed = System.Convert.ToBoolean(reader["preview"]);
			ticket.PONumber = System.Convert.ToString(reader["po_no"]);


			// This is the reverse of GetTicketStatus. Both maps must change together, or an
			// uploaded status would be rejected on the next download.
			switch (System.Convert.ToString(reader["ticket_status"]).ToUpper())
			{
				case "C":
					ticket.Status = TicketStatus.Completed;
					break;
				case "O":
					ticket.Status = TicketStatus.Open;
					break;
				case "I":
					ticket.Status = TicketStatus.Invoiced;
					break;
				case "V":
					ticket.Status = TicketStatus.Void;
					break;
				case "A":
					ticket.Status = TicketStatus.AcceptedBySpotter;
					break;
				case "R":
					ticket.Status = TicketStatus.RejectedBySpotter;
					break;
				default:
					// Unknown ticket status
					return false;
			}

			if (ticket.HasCompleted)
			{
				// Treat ticket completed status as confirmed.
				// We may have an issue if the local modified time stamp is after ticket marked completed on server.
				ticket.CompletedStatusConfirmedTimeUTC = DateTime.UtcNow;
				// The server's completion is treated as confirmed at download time. The MaxValue
				// in the other branch means not yet confirmed.
				ticket.AppendLog(LogType.Succ, "Confirmed completed on server.");
			}
			else
			{
				ticket.CompletedStatusConfirmedTimeUTC = DateTime.MaxValue;
			}

			string uom = System.Convert.ToString(reader["billing_unit"]);
			float grossWeight1 = System.Convert.ToSingle(reader["gross_weight_1"]);
			float tareWeight1 = System.Convert.ToSingle(reader["tare_weight_1"]);
			DateTime? grossTime = Shared.GetSQLCompatibleDateTimeLocal(reader["gross_wgt_time"]);
			DateTime? tareTime = Shared.GetSQLCompatibleDateTimeLocal(reader["tare_wgt_time"]);
			// Columns *_weight_2 hold the weight source code for weight-billed tickets. For
			// volume-billed tickets, gross_weight_2 carries the volume instead, as the volume
			// branch below reads it.
			TicketWeightSource wsGross = GetWeightSource(reader["gross_weight_2"]);
			TicketWeightSource wsTare = GetWeightSource(reader["tare_weight_2"]);

			// For an inbound ticket the gross weight is taken on arrival, so gross maps to
			// weight-in and tare to weight-out. Outbound is the reverse. Move and Internal tickets
			// leave the in and out weights unset here.
			if (ticket.ServiceFunction == TicketServiceFunction.In)
			{
				ticket.WeightIn = GetWeight(grossWeight1, uom);
				ticket.WeightInTime = grossTime;
				ticket.WeightOut = GetWeight(tareWeight1, uom);
				ticket.WeightOutTime = tareTime;
				ticket.WeightInSource = wsGross;
				ticket.WeightOutSource = wsTare;
			}
			else if (ticket.ServiceFunction == TicketServiceFunction.Out)
			{
				ticket.WeightOut = GetWeight(grossWeight1, uom);
				ticket.WeightOutTime = grossTime;
				ticket.WeightIn = GetWeight(tareWeight1, uom);
				ticket.WeightInTime = tareTime;
				ticket.WeightOutSource = wsGross;
				ticket.WeightInSource = wsTare;
			}

			// Seems there is no way to retrieve 'multi_qty_timestamp' & 'misc_qty_timestamp', so use 'gross_wgt_time' as timestamp.
			ticket.QuantityUpdatedTime = grossTime;
			// The gross weight time stands in for the quantity and volume timestamps, as noted
			// above.
			ticket.VolumeUpdatedTime = grossTime;

			// The cust_number column is converted with en-US rules.
			ticket.CustomerNumber = System.Convert.ToDecimal(reader["cust_number"], _defaultCultureInfo);

			ticket.SuburbName = System.Convert.ToString(reader["paid_city"]);
			ticket.SuburbState = System.Convert.ToString(reader["paid_state"]);
			ticket.SuburbPostCode = System.Convert.ToString(reader["paid_zip"]);
			string reference = System.Convert.ToString(reader["Reference"]).Trim();
			// A reference containing '|' marks an ad-hoc ticket without a booking. For example,
			// "R|17" leaves BookingNum empty and takes RouteSumId from TempReference.
			if (!string.IsNullOrEmpty(reference) && reference.Contains('|'))
			{
				// No booking number, use temporary reference as route sum id for ad-hoc ticket
				ticket.RouteSumId = System.Convert.ToString(reader["TempReference"]).Trim();
				ticket.BookingNum = string.Empty;
			}
			else
			{
				ticket.RouteSumId = string.Empty;
				ticket.BookingNum = reference;
			}
			// The reference type follows RouteSumId. So a '|' reference whose TempReference is
			// blank is still typed as a booking number, with an empty booking number.
			ticket.ReferenceType = string.IsNullOrEmpty(ticket.RouteSumId) ? TicketReferenceType.BookingNumber : TicketReferenceType.RouteSumId;

			string linkedToExistingBooking = System.Convert.ToString(reader["LinkedToExistingBooking"]).ToLower();
			// Only the text "true", in any letter case, sets the flag.
			ticket.LinkedToExistingBooking = linkedToExistingBooking == "true";

			ticket.PriceHidden = System.Convert.ToBoolean(reader["hide_wb_prices"]);

			ticket.BillingRateOverriden = System.Convert.ToBoolean(reader["ManualPrice"]);
			ticket.BillingRate = System.Convert.ToDecimal(reader["billing_rate"], _defaultCultureInfo);
			ticket.BillingUnit = System.Convert.ToString(reader["billing_unit"]);
			ticket.BillingMinWeight = System.Convert.ToDecimal((reader["minimum_weight"]), _defaultCultureInfo);
			ticket.BillingInfoId = System.Convert.ToString(reader["pricing_id"]);
			ticket.BillingDetails = System.Convert.ToString(reader["billing_details"]);
			ticket.BillingInfoJSON = System.Convert.ToString(reader["billing_data"]);
			ticket.TotalChargeExcTax = System.Convert.ToDecimal(reader["total_chgs"], _defaultCultureInfo);
			ticket.PaidBy = System.Convert.ToString(reader["paid_by"]);
			ticket.PaymentAmount = System.Convert.ToDecimal(reader["payment"], _defaultCultureInfo);
			ticket.CashPayment = System.Convert.ToDecimal(reader["CashPayment"], _defaultCultureInfo);
			ticket.CardPayment = System.Convert.ToDecimal(reader["CardPayment"], _defaultCultureInfo);
			ticket.VoucherPayment = System.Convert.ToDecimal(reader["VoucherPayment"], _defaultCultureInfo);

			decimal taxRate = System.Convert.ToDecimal(reader["landfill_tax_rate"], _defaultCultureInfo);
			// A zero tax rate uses the current session's rate, so this method needs a session
			// whose InvoiceSetting is not null.
			if (taxRate == 0)
			{
				// We use current invoice setting if tax rate missing.
				ticket.TaxRate = _currentSession.InvoiceSetting.TaxRate;
			}
			else
			{
				ticket.TaxRate = taxRate;
			}

			// Quantity and volume are read only for tickets billed that way. Weight-billed tickets
			// take their amounts from the weight columns above.
			if (ticket.BillingUnitType == TicketBillingType.Quantity)
			{
				ticket.Quantity = System.Convert.ToInt32(reader["misc_qty"]);
			}
			else if (ticket.BillingUnitType == TicketBillingType.Volume)
			{
				ticket.VolumeAmount = System.Convert.ToDecimal(reader["gross_weight_2"]);
			}

			// Image loading needs TicketNumber, which is set above, because local photos are
			// looked up by ticket number.
			ParseTicketImages(ticket, System.Convert.ToString(reader["images"]));
			ticket.Receipts = System.Convert.ToString(reader["check_number"]);

			FillTrailersWeightData(ticket, reader, uom);
			return true;
		}

		/// <summary>
		/// Reads the four gross and four tare trailer weights for Split and TrailerOnly tickets,
		/// and zeroes them for every other type. The gross and tare texts then show only the
		/// truck's share, the combined weight minus all trailers. For example, gross 30000 with
		/// trailers 12000 and 8000 gives a gross text for 10000 in the ticket's unit.
		/// </summary>
		private void FillTrailersWeightData(Ticket ticket, ResultSet reader, string uom)
		{
			SplitWeightType wtt = SplitWeightType.TruckOnly;
			Enum.TryParse<SplitWeightType>(Convert.ToString(reader["split_weight_type"]), out wtt);
			ticket.SplitWeightType = wtt;
			if (ticket.SplitWeightType == SplitWeightType.Split || ticket.SplitWeightType == SplitWeightType.TrailerOnly)
			{
				ticket.WeightGrossTrailer1 = Convert.ToSingle(reader["multi_gross_weight_1"]);
				ticket.WeightGrossTrailer2 = Convert.ToSingle(reader["multi_gross_weight_2"]);
				ticket.WeightGrossTrailer3 = Convert.ToSingle(reader["multi_gross_weight_3"]);
				ticket.WeightGrossTrailer4 = Convert.ToSingle(reader["multi_gross_weight_4"]);
				ticket.WeightTareTrailer1 = Convert.ToSingle(reader["multi_tare_weight_1"]);
				ticket.WeightTareTrailer2 = Convert.ToSingle(reader["multi_tare_weight_2"]);
				ticket.WeightTareTrailer3 = Convert.ToSingle(reader["multi_tare_weight_3"]);
				ticket.WeightTareTrailer4 = Convert.ToSingle(reader["multi_tare_weight_4"]);
			}
			else
			{
				ticket.WeightGrossTrailer1 = 0;
				ticket.WeightGrossTrailer2 = 0;
				ticket.WeightGrossTrailer3 = 0;
				ticket.WeightGrossTrailer4 = 0;
				ticket.WeightTareTrailer1 = 0;
				ticket.WeightTareTrailer2 = 0;
				ticket.WeightTareTrailer3 = 0;
				ticket.WeightTareTrailer4 = 0;
			}

			// Setup split/principle weight and text
			float grossTrailers = ticket.WeightGrossTrailer1 + ticket.WeightGrossTrailer2 + ticket.WeightGrossTrailer3 + ticket.WeightGrossTrailer4;
			// The trailer sums are plain floats. They go through GetWeight so the subtraction
			// below happens in the same unit as the ticket weights.
			float tareTrailers = ticket.WeightTareTrailer1 + ticket.WeightTareTrailer2 + ticket.WeightTareTrailer3 + ticket.WeightTareTrailer4;

			// Total split weights (including trailers)
			GenLib.Periphery.Scale.WeightData grossSplit = ticket.WeightGross - GetWeight(grossTrailers, uom);
			GenLib.Periphery.Scale.WeightData tareSplit = ticket.WeightTare - GetWeight(tareTrailers, uom);

			ticket.WeightGrossText = GenLib.Periphery.Scale.WeightData.GetStandardWeightText(grossSplit, false);
			ticket.WeightTareText = GenLib.Periphery.Scale.WeightData.GetStandardWeightText(tareSplit, false);
		}

		/// <summary>
		/// Adds the ticket's local photos first, then one Photo for each image in the server JSON.
		/// Each server photo is also saved to the local repository. Blank JSON or an empty array
		/// adds nothing, and text that is not a JSON array makes JArray.Parse throw.
		/// </summary>
		private void ParseTicketImages(Ticket ticket, string imgJson)
		{
			if (string.IsNullOrEmpty(imgJson))
			{
				return;
			}

			JArray images = JArray.Parse(imgJson);
			if (images.Count == 0)
			{
				return;
			}

			// Load photos from local database
			List<Photo> localPhotos = PhotoRepository.GetByTicketNumber(ticket.TicketNumber);
			if (localPhotos != null && localPhotos.Count > 0)
			{
				ticket.Photos.AddRange(localPhotos);
			}

			foreach (JToken jo in images)
			{
				Photo photo = new Photo();
				photo.TicketNumber = ticket.TicketNumber;
				photo.DownloadLink = System.Convert.ToString(jo["DownloadLink"]);
				photo.FileName = System.Convert.ToString(jo["DocName"]);
				photo.Description = System.Convert.ToString(jo["Comment"]);
				// The download time records when the server image was seen.
				photo.Sync.DownloadTimeUTC = DateTime.UtcNow;

				ticket.Photos.Add(photo);

				GenLib.Utils.Logger.Info(LogSource, string.Format("Ticket #'{0}': Photo with file name '{1}' added.", ticket.TicketNumber, photo.FileName));
				PhotoRepository.Save(photo);
			}
		}

		/// <summary>
		/// Converts the stored source code: 2 means manual input, 3 means the truck's stored tare
		/// weight, and null or any other number means the scale indicator. Text that is not a
		/// number makes Convert.ToInt32 throw.
		/// </summary>
		private TicketWeightSource GetWeightSource(object value)
		{
			if (value == null)
			{
				return TicketWeightSource.ScaleIndicator;
			}

			int v = System.Convert.ToInt32(value);
			if (v == 2)
			{
				return TicketWeightSource.ManualInput;
			}

			if (v == 3)
			{
				return TicketWeightSource.TruckTareWeight;
			}

			return TicketWeightSource.ScaleIndicator;
		}

		/// <summary>
		/// The column list for ticket queries. It must cover every column FillTicketData and
		/// FillTrailersWeightData read.
		/// </summary>
		private static string TicketQueryDisplayFilter
		{
			get { return @"hauler_truck_no,hauler_container_type,hauler_number,waste_type,tip_sub_loc_no,comment,ext_driver_id,site_number,ticket_number"
																+ @",create_time,ticket_date,update_timestamp,update_time,serv_function,waste_id,license_type,invoice_no,invoice_date,preview,ticket_status"
																+ @",billing_unit,gross_weight_1,tare_weight_1,gross_wgt_time,tare_wgt_time,gross_weight_2,tare_weight_2,cust_number,Reference,TempReference"
																+ @",billing_rate,billing_unit,minimum_weight,total_chgs,paid_by,landfill_tax_rate,payment,CashPayment,CardPayment,VoucherPayment"
																+ @",misc_qty,gross_weight_2,po_no,MasterTicketNumber,SubTicketsList,ManualPrice,images,check_number,LinkedToExistingBooking"
																+ @",paid_city,paid_state,paid_zip,pricing_id,billing_details,billing_data"
																+ @",split_weight_type,multi_gross_weight_1,multi_tare_weight_1,multi_gross_weight_2,multi_tare_weight_2,multi_gross_weight_3,multi_tare_weight_3,multi_gross_weight_4,multi_tare_weight_4"
																+ @",hide_wb_prices,questions_answers,"; }
		}

		/// <summary>
		/// Fetches the given ticket numbers for this site, requiring both site_number and
		/// scale_site_number to equal the configured site. An empty array returns an empty list
		/// without a server call. Rows with an unknown status are dropped.
		/// </summary>
		public List<Ticket> GetTickets(string[] ticketNumbers)
		{
			List<Ticket> items = new List<Ticket>();

			if (ticketNumbers.Length == 0)
			{
				return items;
			}

			string nums = string.Join(", ", ticketNumbers);
			Logger.Info(LogSource, string.Format("FindTickets, ticketNumbers:{0}", nums));

			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.TicketMaster);
			ApiQuery query = api.CreateQuery(schema);

			string filter = string.Format("site_number='{0}' AND scale_site_number='{0}'", Program.InstallationSettings.SiteNumber);
			// The numbers are joined with ", " and placed in the IN list as given, without quotes.
			filter += string.Format(" AND ticket_number IN ({0})", nums);
			Logger.Info(LogSource, string.Format("FindTickets, Query:{0}", filter));
			query.Query = filter;
			query.Display = TicketQueryDisplayFilter;

			query.Output = OutputFormat.Json;
			query.Expand.Add("images");

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				Ticket ticket = new Ticket();
				if (FillTicketData(ticket, reader))
				{
					ticket.AppendLog(LogType.Info, "Downloaded from server.");
					items.Add(ticket);
				}
			}

			Logger.Info(LogSource, string.Format("FindTickets returns {0} tickets.", items.Count));
			return items;
		}

		/// <summary>
		/// Downloads this site's tickets that changed after updatedAfter and are dated within the
		/// display window, following the server's continuation cursor page by page. It stops early
		/// once more than 10000 tickets are collected while pages remain, so the result can exceed
		/// 10000 by up to one page.
		/// </summary>
		public List<Ticket> GetTickets(DateTime updatedAfter)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			Logger.Info(LogSource, string.Format("FindTickets, updatedAfter:{0}", updatedAfter));

			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.TicketMaster);
			ApiQuery query = api.CreateQuery(schema);

			string filter = string.Format("site_number='{0}' AND scale_site_number='{0}'", Program.InstallationSettings.SiteNumber);
			// For example, DisplayTicketsUpdatedInDays = 7 keeps tickets dated from seven days
			// before today onward.
			DateTime date = DateTime.Today.AddDays(-Program.Settings.DisplayTicketsUpdatedInDays);
			filter += string.Format(" AND (ticket_date>='{0:yyyy-MM-dd}')", date);

			// Milliseconds are written explicitly because the "s" format drops them. A time of
			// 08:15:30.045 becomes "...T08:15:30.045", so changes within the same second are not
			// fetched again.
			filter += string.Format(" AND (update_timestamp>'{0:s}.{1:000}')", updatedAfter, updatedAfter.Millisecond);
			Logger.Info(LogSource, string.Format("FindTickets, Query:{0}", filter));
			query.Query = filter;
			query.Display = TicketQueryDisplayFilter;

			query.Output = OutputFormat.Json;
			query.Expand.Add("images");

			int MaxQueryCount = 10000;
			bool hasMore = true;

			string start = string.Empty;
			List<Ticket> items = new List<Ticket>();

			do
			{
				if (!string.IsNullOrEmpty(start))
				{
					// The first request has no start. Later requests pass the NextResult cursor
					// from the previous page.
					query.Start = start;
					Logger.Info(LogSource, string.Format("Downloading more tickets starting at '{0}'...", query.Start));
				}

				sw.Restart();
				ResultSet reader = ExecuteReader(query);

				hasMore = reader.HasMore;
				start = reader.NextResult;
				Logger.Info(LogSource, string.Format("Download tickets took {0} ms (rowCount:{1}, nextResult: '{2}')", sw.ElapsedMilliseconds, reader.RowCount, start));

				while (reader.Next())
				{
					Ticket ticket = new Ticket();
					if (FillTicketData(ticket, reader))
					{
						ticket.AppendLog(LogType.Info, "Downloaded from server.");
						items.Add(ticket);
					}
				}

				// The limit is checked after a page is added, so it ends the loop only when the
				// server still reports more rows.
				if (items.Count > MaxQueryCount && hasMore)
				{
					Logger.Warn(LogSource, string.Format("Too many tickets ({0} > {1}), stop downloading.", items.Count, MaxQueryCount));
					hasMore = false;
				}
			} while (hasMore);

			Logger.Info(LogSource, string.Format("FindTickets returns {0} tickets in total.", items.Count));
			return items;
		}

		/// <summary>
		/// The amount is turned into text first, so float, decimal and string inputs all go through
		/// the same parser with the given unit.
		/// </summary>
		private GenLib.Periphery.Scale.WeightData GetWeight(object amount, string uom)
		{
			GenLib.Periphery.Scale.WeightData result = new GenLib.Periphery.Scale.WeightData();

			GenLib.Periphery.Scale.WeightData.TryParse(System.Convert.ToString(amount), uom, out result);

			return result;
		}

		/// <summary>
		/// Converts a model status to the server's one-letter code. New is sent as "O", the same as
		/// Open. A status not listed gives an empty string.
		/// </summary>
		private string GetTicketStatus(TicketStatus status)
		{
			string s = string.Empty;

			switch (status)
			{
				case TicketStatus.New:
				case TicketStatus.Open:
					s = "O";
					break;
				case TicketStatus.Completed:
					s = "C";
					break;
				case TicketStatus.AcceptedBySpotter:
					s = "A";
					break;
				case TicketStatus.RejectedBySpotter:
					s = "R";
					break;
				case TicketStatus.Invoiced:
					s = "I";
					break;
				case TicketStatus.Void:
					s = "V";
					break;
				default:
					break;
			}

			return s;
		}

		private SplitWeightType ParseSplitWeightType(string type)
		{
			SplitWeightType wt = SplitWeightType.TruckOnly;
			Enum.TryParse<SplitWeightType>(type, out wt);
			return wt;
		}

		/// <summary>
		/// Builds one upload record for a ticket or sub-ticket. A server id marks an update and
		/// sets update_user_id; no id marks a create and sets create_user_id. The billing type
		/// decides which amount columns are sent, and weights are converted to the billing unit
		/// first. The final "updated" flag is always sent.
		/// </summary>
		private Record CreateWebApiRecord(Ticket ticket)
		{
			Record rec = new Record();

			// Update or create
			if (!string.IsNullOrEmpty(ticket.IdFromServer))
			{
				rec.Add("$id", ticket.IdFromServer);
				rec.Add("update_user_id", _user.UserName);
			}
			else
			{
				rec.Add("create_user_id", _user.UserName);
			}

			if (!string.IsNullOrEmpty(ticket.TicketNumber))
			{
				rec.Add("ticket_number", ticket.TicketNumber);
			}

			// A sub-ticket names its master ticket. A master instead lists its sub-ticket numbers,
			// comma-separated, and never sends both.
			if (!string.IsNullOrEmpty(ticket.MasterTicketNumber))
			{
				rec.Add("MasterTicketNumber", ticket.MasterTicketNumber);
			}
			else if (ticket.SubTickets.Count > 0)
			{
				List<string> subTicketNumbers = new List<string>();
				foreach (Ticket sub in ticket.SubTickets)
				{
					subTicketNumbers.Add(sub.TicketNumber);
				}

				rec.Add("SubTicketsList", string.Join(",", subTicketNumbers));
			}

			rec.Add("ticket_status", GetTicketStatus(ticket.Status));
			if (ticket.GenerationTime != null)
			{
				// The kind is cleared so the date and time are sent as entered, without a
				// time-zone conversion. create_time is seconds since midnight: 14:30:15 gives
				// 52215.
				DateTime dt = DateTime.SpecifyKind(ticket.GenerationTime.Value, DateTimeKind.Unspecified);
				rec.Add("ticket_date", dt.Date);
				TimeSpan t = dt.TimeOfDay;
				rec.Add("create_time", (int)t.TotalSeconds);
			}

			if (ticket.UpdateTimeForDisplayUtc.HasValue)
			{
				rec.Add("update_time", ticket.UpdateTimeForDisplayUtc.Value.ToString("O"));
			}

			// Both site columns carry the scale site, as the comment below says. GetTickets
			// filters on both columns.
			rec.Add("scale_site_number", ticket.SiteNumber);

			// We get the ticket data from scale site, so both site_number and scale_site_number use scale site number.
			rec.Add("site_number", ticket.SiteNumber);

			// A booking reference sends the customer number. A route-summary reference always
			// sends customer 0.
			if (ticket.ReferenceType == TicketReferenceType.BookingNumber)
			{
				rec.Add("Reference", ticket.BookingNum);
				rec.Add("cust_number", ticket.CustomerNumber);
			}
			else
			{
				rec.Add("Reference", ticket.RouteSumId);
				rec.Add("cust_number", 0);
			}

			// Add suburb
			rec.Add("paid_city", ticket.SuburbName);
			rec.Add("paid_state", ticket.SuburbState);
			rec.Add("paid_zip", ticket.SuburbPostCode);

			rec.Add("waste_type", ticket.WasteType);
			rec.Add("questions_answers", ticket.WasteTypeQuestionsAnswers);
			rec.Add("tip_sub_loc_no", ticket.SubLocationId);

			rec.Add("hauler_truck_no", ticket.TruckNumber);

			rec.Add("ext_driver_id", ticket.ExtDriverId);

			rec.Add("hauler_container_type", ticket.ContainerType);
			// The hauler number is sent without trailing zeros, so 123.4500 becomes "123.45".
			rec.Add("hauler_number", ticket.HaulerNumber.ToString("0.###"));

			// An enum value of 0 leaves serv_function out of the record. Any other value is sent
			// as its lower-case name, such as "out".
			if (ticket.ServiceFunction != 0)
			{
				rec.Add("serv_function", ticket.ServiceFunction.ToString().ToLower());
			}

			rec.Add("comment", ticket.Comment);
			rec.Add("waste_id", ticket.WasteId);
			rec.Add("license_type", ticket.LicenseType);

			DateTime? gt = ticket.WeightGrossTime;
			DateTime? tt = ticket.WeightTareTime;

			if (ticket.BillingUnitType == TicketBillingType.Weight)
			{
				GenLib.Periphery.Scale.UnitOfMessure uom = GenLib.Periphery.Scale.UnitOfMessure.Kilogram;
				// If the billing unit text does not parse, the weights are sent in kilograms.
				GenLib.Periphery.Scale.WeightData.TryParseUnitOfMeasurement(ticket.BillingUnit, out uom);
				GenLib.Periphery.Scale.WeightData gross = ticket.WeightGrossCombined.ConvertTo(uom);
				GenLib.Periphery.Scale.WeightData tare = ticket.WeightTareCombined.ConvertTo(uom);

				rec.Add("gross_weight_1", gross.Amount);
				rec.Add("tare_weight_1", tare.Amount);
				rec.Add("tonnage_1", ticket.WeightNetCombined.ConvertTo(uom).Amount);
				rec.Add("minimum_weight", ticket.BillingMinWeight);

				TicketWeightSource gws = ticket.WeightGrossSource;
				TicketWeightSource tws = ticket.WeightTareSource;
				// For a trailer-only ticket, the weigh times and sources come from the trailer
				// ticket, not from the truck.
				if (ticket.SplitWeightType == SplitWeightType.TrailerOnly)
				{
					gt = ticket.TrailerTicket.WeightGrossTime;
					tt = ticket.TrailerTicket.WeightTareTime;
					gws = ticket.TrailerTicket.WeightGrossSource;
					tws = ticket.TrailerTicket.WeightTareSource;
				}

				// The source is sent as its integer code, which GetWeightSource reads back after a
				// download.
				rec.Add("gross_weight_2", ((int)gws).ToString());
				rec.Add("tare_weight_2", ((int)tws).ToString());

				// Split weight data
				rec.Add("split_weight_type", ticket.SplitWeightType.ToString());
				rec.Add("multi_gross_weight_1", ticket.WeightGrossTrailer1);
				rec.Add("multi_gross_weight_2", ticket.WeightGrossTrailer2);
				rec.Add("multi_gross_weight_3", ticket.WeightGrossTrailer3);
				rec.Add("multi_gross_weight_4", ticket.WeightGrossTrailer4);
				rec.Add("multi_tare_weight_1", ticket.WeightTareTrailer1);
				rec.Add("multi_tare_weight_2", ticket.WeightTareTrailer2);
				rec.Add("multi_tare_weight_3", ticket.WeightTareTrailer3);
				rec.Add("multi_tare_weight_4", ticket.WeightTareTrailer4);
			}
			else if (ticket.BillingUnitType == TicketBillingType.Quantity)
			{
				rec.Add("misc_qty", ticket.Quantity);
				// With no recorded update time, both weigh times become the current local time.
				gt = tt = ticket.QuantityUpdatedTime.HasValue ? ticket.QuantityUpdatedTime.Value : DateTime.Now;
			}
			else if (ticket.BillingUnitType == TicketBillingType.Volume)
			{
				rec.Add("gross_weight_2", ticket.VolumeAmount);
				gt = tt = ticket.VolumeUpdatedTime.HasValue ? ticket.VolumeUpdatedTime.Value : DateTime.Now;
			}

			if (gt.HasValue)
			{
				// Times are converted to local time before sending.
				rec.Add("gross_wgt_time", gt.Value.ToLocalTime());
			}

			if (tt.HasValue)
			{
				rec.Add("tare_wgt_time", tt.Value.ToLocalTime());
			}

			// The pricing info
			rec.Add("ManualPrice", ticket.BillingRateOverriden);
			rec.Add("billing_rate", ticket.BillingRate);
			rec.Add("billing_unit", ticket.BillingUnit);
			rec.Add("total_chgs", ticket.TotalChargeExcTax);
			rec.Add("landfill_tax_rate", ticket.TaxRate);

			// Pricing ID
			if (!ticket.BillingRateOverriden)
			{
				// An overridden rate sends no pricing id, so the server does not link the ticket
				// to a price row.
				rec.Add("pricing_id", ticket.BillingInfoId);
			}

			// Price matching process
			rec.Add("billing_details", ticket.BillingDetails);
			rec.Add("billing_data", ticket.BillingInfoJSON);

			// Price Payment
			rec.Add("payment", ticket.PaymentAmount);
			rec.Add("CashPayment", ticket.CashPayment);
			rec.Add("CardPayment", ticket.CardPayment);
			rec.Add("VoucherPayment", ticket.VoucherPayment);

			// Other fields
			rec.Add("po_no", ticket.PONumber);
			rec.Add("check_number", ticket.Receipts);

			// Set 'updated' flag to TRUE, and make sure we treat it as newly created ticket in the first time ticket download from server.
			rec.Add("updated", "TRUE");

			// Each field added above must match a column in TicketQueryDisplayFilter for it to
			// come back on download.
			return rec;
		}

		/// <summary>
		/// Collects the master and every sub-ticket whose IsNewlyCreated equals the flag.
		/// CreateTicket therefore sends only new records, and UpdateTicket sends only existing
		/// ones.
		/// </summary>
		private RecordSet GetWebApiRecordSet(Ticket ticket, bool newlyCreated)
		{
			RecordSet recSet = new RecordSet();

			if (ticket.Sync.IsNewlyCreated == newlyCreated)
			{
				recSet.Add(CreateWebApiRecord(ticket));
			}

			foreach (Ticket subTicket in ticket.SubTickets)
			{
				if (subTicket.Sync.IsNewlyCreated == newlyCreated)
				{
					recSet.Add(CreateWebApiRecord(subTicket));
				}
			}

			return recSet;
		}

		/// <summary>
		/// Call '/landfill/booking'
		/// If creation of a new Ticket succeeds then update the Ticket with the '$id'.
		/// </summary>
		/// <param name="ticket"></param>
		public void CreateTicket(Ticket ticket)
		{
			// When no record is new, the method returns without calling the server. API errors are
			// rethrown through TransformApiException; other exceptions reach the caller unchanged.
			// Server ids are written back only after a successful create.
			Logger.Info(LogSource, string.Format("Uploading new ticket: {0}", ticket));

			RecordSet recSet = GetWebApiRecordSet(ticket, true);
			if (recSet.Count == 0)
			{
				return;
			}

			StringCollection result = null;

			try
			{
				Api api = CreateApiWithCredentials();
				EntitySchema schema = GetEntitySchema(api, StandardEntities.TicketMaster);
				result = api.CreateCreate(schema, recSet).Execute();
			}
			catch (DalvariaApi.ApiException ex)
			{
				string err = GetDetailErrorMessage(ex);
				CrashReporter.TrackEvent(string.Format("CreateTicket failed: {0}", err));
				throw TransformApiException(err, ex, ticket);
			}

			SaveIdFromServerToTicket(result, ticket);

			CrashReporter.TrackEvent("CreateTicket succ");
		}

		/// <summary>
		/// We can't rely on the idented result string to identify the correct ticket. The only way we know which ticket the ID belongs to is the ticket number.
		/// </summary>
		/// <param name="result"></param>
		/// <param name="ticket"></param>
		private void SaveIdFromServerToTicket(StringCollection result, Ticket ticket)
		{
			// Each returned id is split on '|' and its second part, or the whole id when there is
			// no '|', is compared with the ticket numbers. The full id is then stored on the
			// master or on the matching sub-ticket. For example, "P|1001" goes to the ticket
			// numbered "1001". Blank and unmatched ids are only logged.
			foreach (string id in result)
			{
				Logger.Info(LogSource, string.Format("Upload result: {0}", id));

				if (string.IsNullOrEmpty(id))
				{
					continue;
				}
				string[] strs = id.Split(new char[] { '|' });

				string ticketNum = string.Empty;
				if (strs.Length >= 2)
				{
					ticketNum = strs[1];
				}
				else if (strs.Length == 1)
				{
					ticketNum = strs[0];
				}

				// Attempt to match the returned ID with its ticket#.
				if (!string.IsNullOrEmpty(ticketNum))
				{
					if (ticketNum == ticket.TicketNumber)
					{
						ticket.IdFromServer = id;
						Logger.Info(LogSource, string.Format("Saving id from server to ticket: {0}", id));
					}
					else
					{
						Ticket subTicket = ticket.SubTickets.Find((e) => { return e.TicketNumber == ticketNum; });
						if (subTicket != null)
						{
							subTicket.IdFromServer = id;
							Logger.Info(LogSource, string.Format("Saving id from server to sub-ticket: {0}", id));
						}
					}
				}
			}
		}

		/// <summary>
		/// Because we don't have any chance to restore the ticket status back to 'Open' for a 'completed' ticket, 
		/// all modification here on 'completed' ticket must be handled by a dedicated action.
		/// </summary>
		/// <param name="ticket"></param>
		/// <exception cref="ApplicationException">If operation failed.</exception>
		public void UpdateCompletedTicket(Ticket ticket)
		{
			// Sends only id and comment for the master, plus those sub-tickets marked
			// ModifiedAfterCompleted. Only a server error whose EntityID equals the master's full
			// server id is treated as a failure; it is marked critical and not retried. Transport
			// and API failures throw ApplicationException with "DoNotRetry" set to false.
			Logger.Info(LogSource, string.Format("Uploading a COMPLETED ticket: {0}", ticket));

			// TRD: '{"Values":[{"id":"0.LDA400|303555", "comment":"This is comment"}]}'
			List<object> items = new List<object>();

			items.Add(new
			{
				id = ticket.IdFromServer,
				comment = ticket.Comment,
			});

			foreach (Ticket sub in ticket.SubTickets)
			{
				if (sub.ModifiedAfterCompleted)
				{
					items.Add(new
					{
						id = sub.IdFromServer,
						comment = sub.Comment,
					});
				}
			}

			// The body is {"Values":[{id, comment}, ...]}, serialized with indentation.
			string param = JsonConvert.SerializeObject(new { Values = items.ToArray() }, Formatting.Indented);

			bool doNotRetry = false;
			string error = null;

			try
			{
				Api api = CreateApiWithCredentials();
				string res = api.ExecuteRaw(CustomActions.SaveWeighbridgeTicket, string.Empty, "POST", param);

				// The follwoing JSON contains error info at '$.errors[?(@.EntityID=='303555')].ErrorText'
				//{"id":"0.LDA400","name":"0.LDA400@0.0"
				//,"errors":[{"EntityID":"303555","ErrorText":"Line 0.LDA400|303555: Changes to a closed ticket require the ticket to be re-opened.  Please reopen.\n","ErrorContext":""}]
				//,"rows":[{"id":"303555","weight_tolerance":0,"containers":1}]}
				JObject json = JObject.Parse(res);
				// JObject.Parse throws on a response that is not a JSON object; such an exception
				// is caught only if it is one of the types below.
				if (json != null)
				{
					if (json["errors"] != null)
					{
						// Errors reported for sub-tickets are not matched here, so they do not
						// fail the call.
						JToken thisOne = ((JArray)json["errors"]).FirstOrDefault(x => { return System.Convert.ToString(x["EntityID"]) == ticket.IdFromServer; });
						if (thisOne != null)
						{
							error = string.Format("{0}: {1}", SyncInfo.CriticalErrorPrefix, System.Convert.ToString(thisOne["ErrorText"]));
							doNotRetry = true;
						}
					}
				}
			}
			catch (WebException ex)
			{
				error = ex.Message;
			}
			catch (ApiException ex)
			{
				error = GetDetailErrorMessage(ex);
			}
			catch (ApplicationException ex)
			{
				error = ex.Message;
			}

			if (!string.IsNullOrEmpty(error))
			{
				Logger.Error(LogSource, string.Format("Failed to update completed ticket {0}: {1}", ticket.IdFromServer, error));
				CrashReporter.TrackEvent("UpdateCompletedTicket failed");
				// The Data entry tells the caller whether retrying can help.
				throw new ApplicationException(error) { Data = { { "DoNotRetry", doNotRetry } } };
			}

			Logger.Info(LogSource, string.Format("Update completed ticket succ: {0}.", ticket.IdFromServer));
			CrashReporter.TrackEvent("UpdateCompletedTicket succ");
		}

		/// <summary>
		/// Uploads existing tickets. If the update succeeds and any sub-ticket is new, it also
		/// calls CreateTicket for the master, which uploads only the new sub-tickets and stores
		/// their server ids. A failed update throws before the create step runs.
		/// </summary>
		public void UpdateTicket(Ticket ticket)
		{
			Logger.Info(LogSource, string.Format("Uploading ticket: {0}", ticket));

			RecordSet recSet = GetWebApiRecordSet(ticket, false);
			if (recSet.Count == 0)
			{
				return;
			}

			Api api = CreateApiWithCredentials();
			EntitySchema schema = GetEntitySchema(api, StandardEntities.TicketMaster);
			ApiUpdate update = api.CreateUpdate(schema, recSet);

			try
			{
				update.Execute();
			}
			catch (DalvariaApi.ApiException ex)
			{
				string err = GetDetailErrorMessage(ex);
				CrashReporter.TrackEvent(string.Format("UpdateTicket failed: {0}", err));
				throw TransformApiException(err, ex, ticket);
			}

			CrashReporter.TrackEvent("UpdateTicket succ");

			// Added new sub-tickets need to be uploaded by 'Create' command. We need to call CREATE as well.
			List<Ticket> subTickets = ticket.SubTickets.FindAll((e) => { return e.Sync.IsNewlyCreated; });
			// FindAll never returns null, so only the count decides here.
			if (subTickets != null && subTickets.Count > 0)
			{
				Logger.Info(LogSource, string.Format("Using CREATE as well because of it has newly created sub-ticket(s)."));
				this.CreateTicket(ticket);
			}
		}

		/// <summary>
		/// Wraps an API error. A message carrying the critical-error prefix sets "DoNotRetry", and
		/// also "ReOpenTicket" when the ticket is Completed. Other errors carry no flags.
		/// </summary>
		private ApplicationException TransformApiException(string err, Exception ex, Ticket ticket)
		{
			ApplicationException appEx = new ApplicationException(err, ex);
			if (err.Contains(SyncInfo.CriticalErrorPrefix))
			{
				appEx.Data["DoNotRetry"] = true;
				if (ticket.Status == TicketStatus.Completed)
				{
					appEx.Data["ReOpenTicket"] = true;
				}
			}

			return appEx;
		}

		/// <summary>
		/// Builds the message as the exception text, then ": ", then each row error as
		/// "field:error; ". For example, message "Save failed" with errors (po_no, required) and
		/// (blank field, bad) gives "Save failed: po_no:required; bad; ". With no row errors it
		/// uses the exception message, and if that is blank, the full exception text.
		/// </summary>
		private string GetDetailErrorMessage(DalvariaApi.ApiException ex)
		{
			string details = string.Empty;
			if (ex.Errors != null && ex.Errors.Count > 0)
			{
				foreach (ApiRowErrors rowErrors in ex.Errors)
				{
					foreach (ApiError apiError in rowErrors.Errors)
					{
						string s = string.Format("{0}{1}", !string.IsNullOrWhiteSpace(apiError.Field) ? apiError.Field + ":" : string.Empty, apiError.Error);
						if (!string.IsNullOrWhiteSpace(s))
						{
							details += s + "; ";
						}
					}
				}
			}

			if (!string.IsNullOrWhiteSpace(details))
			{
				details = string.Join(": ", ex.Message, details);
			}
			else
			{
				details = ex.Message;
			}

			if (string.IsNullOrWhiteSpace(details))
			{
				details = ex.ToString();
			}

			return details;
		}

		public void DeleteTicket(Ticket ticket)
		{

		}
		#endregion

		#region ITicketService Members

		/// <summary>
		/// Stamps the local modified time before uploading, so the stamp stays even if the upload
		/// throws. The UploadImageToAzure setting chooses between the Azure file uploader and the
		/// server's upload_file action.
		/// </summary>
		public void CreateTicketPhoto(Ticket ticket, Photo photo)
		{
			GenLib.Utils.Logger.Info(LogSource, string.Format("Uploading ticket ({0}) photo {1}", ticket.TicketNumber, photo.FileName));
			photo.Sync.LocalModifiedTimeUTC = DateTime.UtcNow;

			if (Program.Settings.UploadImageToAzure)
			{
				DoUploadPhotoToAzure(ticket, photo);
			}
			else
			{
				DoUploadPhotoToDalvaria(ticket, photo);
			}
		}

		/// <summary>
		/// Builds the attachment link id "site-ticket". A numeric site number is truncated to an
		/// integer, so "12.0" and "12.7" both become "12", giving "12-1001". A non-numeric site
		/// number is used as written.
		/// </summary>
		private string GetTicketLinkIdForAttachment(Ticket ticket)
		{
			string siteNo = ticket.SiteNumber;
			decimal dblSiteNo;
			if (decimal.TryParse(siteNo, out dblSiteNo))
			{
				siteNo = Decimal.ToInt32(dblSiteNo).ToString();
			}

			return string.Format("{0}-{1}", siteNo, ticket.TicketNumber);
		}

		/// <summary>
		/// Uploads the photo file from the session's attachment folder and waits for it to finish.
		/// An error with the critical flag gets the critical prefix and is thrown as
		/// ApplicationException; success stores the server's link id on the photo.
		/// </summary>
		private void DoUploadPhotoToAzure(Ticket ticket, Photo photo)
		{
			GenLib.Utils.Logger.Info(LogSource, string.Format("Uploading file \"{0}\" to Azure server...", photo.FileName));

			string error = null;
			AzureFileStorageLib.FileUploader uploader = new AzureFileStorageLib.FileUploader(CreateApiWithCredentials(),
				AzureFileStorageLib.LinkToDestination.WeighBridge,
				GetTicketLinkIdForAttachment(ticket),
				Path.Combine(CurrentSession.AttachmentFileFolder, photo.FileName)
				);
			uploader.CreateDateTime = photo.GenerationTimeUTC;
			uploader.MimeType = "image/jpeg";
			uploader.Description = photo.Description;
			uploader.Category = photo.Category;
			// Wait blocks this thread, and any exception from the upload task reaches the caller
			// wrapped in AggregateException.
			uploader.UploadAsync().Wait();

			error = uploader.Result.Error;
			if (!string.IsNullOrEmpty(error))
			{
				if (uploader.Result.IsCriticalError)
				{
					error = string.Format("{0}: {1}", SyncInfo.CriticalErrorPrefix, error);
				}

				CrashReporter.TrackEvent("UploadPhotoToAzure failed");
				throw new ApplicationException(string.Format("Failed to upload photo \"{0}\": {1}", photo.FileName, error));
			}
			else
			{
				photo.IdFromServer = uploader.Result.LinkIdFromServer;
				Logger.Info(LogSource, string.Format("Upload succ: {0}, IdFromServer:'{1}'.", photo.FileName, photo.IdFromServer));
				CrashReporter.TrackEvent("UploadPhotoToAzure succ");
			}
		}

		/// <summary>
		/// Call custom action 'upload_file'
		/// </summary>
		/// <param name="ticket"></param>
		/// <param name="photo"></param>
		private void DoUploadPhotoToDalvaria(Ticket ticket, Photo photo)
		{
			// Reads the whole file into memory and posts it base64-encoded with its metadata.
			// IOException, which includes a missing file, is logged and rethrown. An empty file is
			// logged and skipped without throwing, so the photo gets no server id. Server, web and
			// API errors throw ApplicationException.
			GenLib.Utils.Logger.Info(LogSource, string.Format("Uploading file \"{0}\" to Dalvaria server...", photo.FileName));

			byte[] bytes = null;
			string filePath = Path.Combine(CurrentSession.AttachmentFileFolder, photo.FileName);

			try
			{
				using (FileStream fs = new FileStream(filePath, FileMode.Open))
				{
					using (MemoryStream ms = new MemoryStream())
					{
						fs.CopyTo(ms);
						bytes = ms.ToArray();
					}
				}

				Logger.Info(LogSource, string.Format("File size: {0:#,###.##} Bytes", bytes.Length));
			}
			catch (IOException e)
			{
				Logger.Error(LogSource, string.Format("Error when reading file: {0}", e.Message));
				CrashReporter.TrackEvent("UploadPhotoToDalvaria read file failed");
				throw;
			}

			// This return leaves IdFromServer unset without raising an error.
			if (bytes == null || bytes.Length == 0)
			{
				Logger.Error(LogSource, "File size is 0. Nothing to upload.");
				return;
			}

			JObject p = new JObject();
			p["linkID"] = GetTicketLinkIdForAttachment(ticket);
			p["linkTo"] = "WeighBridge";
			// The creation time is sent as "dd/MM/yyyy HH:mm:ss" in UTC.
			p["createDatetime"] = photo.GenerationTimeUTC.ToString("dd/MM/yyyy HH:mm:ss");
			p["mimeType"] = "image";
			p["fileName"] = photo.FileName;
			p["category"] = photo.Category;
			p["description"] = photo.Description;
			p["content"] = Convert.ToBase64String(bytes);

			// Post with params and handle only the error.
			string error = null;

			try
			{
				Api api = CreateApiWithCredentials();
				string result = api.ExecuteRaw(CustomActions.UploadFile, string.Empty, "POST", p.ToString());

				JObject json = (JObject)ParseJson(result);
				// An empty response makes ParseJson return null. The exception thrown here is
				// caught by the ApplicationException handler below and reported as an upload
				// failure.
				if (json == null)
				{
					throw new ApplicationException("Server didn't return a valid JSON object.");
				}

				string s = Convert.ToString(json["error"]);
				if (!string.IsNullOrEmpty(s))
				{
					// A server-side error text is marked critical, so callers can tell it apart
					// from transport failures.
					error = string.Format("{0}: {1}", SyncInfo.CriticalErrorPrefix, s);
				}
				else
				{
					photo.IdFromServer = Convert.ToString(json["linkID"]);
				}
			}
			catch (WebException ex)
			{
				error = ex.Message;
			}
			catch (ApiException ex)
			{
				error = GetDetailErrorMessage(ex);
			}
			catch (ApplicationException ex)
			{
				error = ex.Message;
			}

			if (!string.IsNullOrEmpty(error))
			{
				Logger.Error(LogSource, string.Format("Failed to upload file {0}: {1}", photo.FileName, error));
				CrashReporter.TrackEvent("UploadPhotoToDalvaria failed");
				throw new ApplicationException(error);
			}

			Logger.Info(LogSource, string.Format("Upload succ: {0}, IdFromServer:'{1}'.", photo.FileName, photo.IdFromServer));
			CrashReporter.TrackEvent("UploadPhotoToDalvaria succ");
		}
		#endregion

		#region ITicketService Members

		/// <summary>
		/// Only the text "true", in any letter case, marks a trailer active. Tare and gross limits
		/// convert from the row without an explicit culture.
		/// </summary>
		private void FillTruckTrailerData(TruckTrailer item, ResultSet reader)
		{
			item.Id = System.Convert.ToString(reader["$id"]);
			item.TareWeightInKg = System.Convert.ToDecimal(reader["tare_weight"]);
			item.TareWeightDate = Shared.GetSQLCompatibleDateTimeLocal(reader["tare_date"]);
			item.TareWeightExpiryDate = Shared.GetSQLCompatibleDateTimeLocal(reader["tare_expiry"]);
			item.GrossMassLimitInTonne = System.Convert.ToDecimal(reader["maximum_weight"]);
			item.Active = System.Convert.ToString(reader["active"]).ToLower() == "true";
		}

		/// <summary>
		/// Pages through all vehicle trailers with the same offset and count limits as
		/// GetCustomers: offset 0 or more, count from 1 to 1000.
		/// </summary>
		public List<TruckTrailer> GetTruckTrailers(int offset, int count, out bool hasMore)
		{
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (count <= 0 || count > 1000)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			Logger.Info(LogSource, string.Format("GetTruckTrailers: offset={0}, count={1}", offset, count));
			List<TruckTrailer> items = new List<TruckTrailer>();

			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.VehicleTrailer);
			ApiQuery query = api.CreateQuery(schema);
			query.Output = OutputFormat.Json;

			query.Offset = offset;
			query.Count = count;

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				TruckTrailer item = new TruckTrailer();
				FillTruckTrailerData(item, reader);
				items.Add(item);
			}

			hasMore = reader.HasMore;

			string first = items.Count > 0 ? items[0].Id.ToString() : "N/A";
			string last = items.Count > 0 ? items[items.Count - 1].Id.ToString() : "N/A";
			Logger.Info(LogSource, string.Format("GetTruckTrailers: found {0} TruckTrailers ({1} ... {2}), hasMore={3}", items.Count, first, last, hasMore));

			return items;
		}

		/// <summary>
		/// Posts a trailer's tare weight through the shared SaveTareWeight action. Dates are sent
		/// as "dd/MM/yyyy" or empty. An "error" field in the response becomes ApplicationException,
		/// and API errors are wrapped with their detailed message.
		/// </summary>
		public void SaveTruckTrailerTareWeight(TruckTrailer trailer)
		{
			Logger.Info(LogSource, string.Format("Uploading TruckTrailer: {0}", trailer));
			string param = string.Format("TrailerID={0}&TareWeight={1}&TareDate={2}&TareExpiryDate={3}",
				GetEscapedString(trailer.Id),
				trailer.TareWeightInKg,
				trailer.TareWeightDate.HasValue ? trailer.TareWeightDate.Value.ToString("dd/MM/yyyy") : string.Empty,
				trailer.TareWeightExpiryDate.HasValue ? trailer.TareWeightExpiryDate.Value.ToString("dd/MM/yyyy") : string.Empty
				);

			string cmd = CustomActions.SaveTareWeight;
			Logger.Info(LogSource, string.Format("Calling custom API: {0}, params=\"{1}\"", cmd, param));
			try
			{
				Api api = CreateApiWithCredentials();
				string result = api.ExecuteRaw(cmd, param, "POST");
				JObject json = (JObject)ParseJson(result);
				string error = Convert.ToString(json["error"]);
				if (!string.IsNullOrEmpty(error))
				{
					Logger.Error(LogSource, string.Format("Server returned an error when updating TruckTrailer \"{0}\" tare weight: {1}", trailer.Id, error));
					throw new ApplicationException(error);
				}

				Logger.Info(LogSource, string.Format("TruckTrailer \"{0}\" tare weight updated succ.", trailer.Id));
			}
			catch (DalvariaApi.ApiException ex)
			{
				throw new ApplicationException(GetDetailErrorMessage(ex), ex);
			}
		}

		/// <summary>
		/// Only the text "true", in any letter case, marks a truck disabled. Alert notes and
		/// trailer id are trimmed.
		/// </summary>
		private void FillTruckData(Truck item, ResultSet reader)
		{
			item.TruckNumber = System.Convert.ToString(reader["truck_no"]);
			item.PlateNumber = System.Convert.ToString(reader["plate_no"]);
			item.MdtSerialNum = System.Convert.ToString(reader["MDTserial"]);
			item.Class = System.Convert.ToString(reader["class"]);
			item.CertifiedWasteTypes = System.Convert.ToString(reader["cert_waste_type"]);
			item.ContainerTypes = System.Convert.ToString(reader["container_type"]);
			item.TareWeightInKg = System.Convert.ToDecimal(reader["tare_wgt_1"]);
			item.TareWeightDate = Shared.GetSQLCompatibleDateTimeLocal(reader["tare_date_1"]);
			item.TareWeightExpiryDate = Shared.GetSQLCompatibleDateTimeLocal(reader["tare_expiry"]);
			item.CustomerNumber = System.Convert.ToDecimal(reader["cust_number"]);
			item.GrossMassLimitInTonne = System.Convert.ToDecimal(reader["MaximumWeight"]);
			item.Disabled = System.Convert.ToString(reader["Disabled"]).ToLower() == "true";
			item.Alerts = System.Convert.ToString(reader["alert_notes"]).Trim();
			item.TrailerId = System.Convert.ToString(reader["trailer_id"]).Trim();
		}

		/// <summary>
		/// Pages through all vehicles with the same offset and count limits, and expands
		/// alert_notes so FillTruckData can read them.
		/// </summary>
		public List<Truck> GetTrucks(int offset, int count, out bool hasMore)
		{
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (count <= 0 || count > 1000)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			Logger.Info(LogSource, string.Format("GetTrucks: offset={0}, count={1}", offset, count));
			List<Truck> items = new List<Truck>();

			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.Vehicle);
			ApiQuery query = api.CreateQuery(schema);
			query.Output = OutputFormat.Json;

			query.Offset = offset;
			query.Count = count;

			query.Expand.Add("alert_notes");

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				Truck item = new Truck();
				FillTruckData(item, reader);
				items.Add(item);
			}

			hasMore = reader.HasMore;

			string first = items.Count > 0 ? items[0].TruckNumber.ToString() : "N/A";
			string last = items.Count > 0 ? items[items.Count - 1].TruckNumber.ToString() : "N/A";
			Logger.Info(LogSource, string.Format("GetTrucks: found {0} Trucks ({1} ... {2}), hasMore={3}", items.Count, first, last, hasMore));

			return items;
		}

		/// <summary>
		/// Searches trucks whose truck or plate number contains the text. A null or empty text sets
		/// no condition, so the query returns whatever vehicles the server gives without a filter.
		/// </summary>
		public List<Truck> GetTrucks(string truckOrPlateNum)
		{
			Logger.Info(LogSource, string.Format("GetTruckList: \"{0}\"", truckOrPlateNum));
			List<Truck> items = new List<Truck>();

			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.Vehicle);
			ApiQuery query = api.CreateQuery(schema);
			query.Expand.Add("alert_notes");
			
			if (!string.IsNullOrEmpty(truckOrPlateNum))
			{
				query.Query = string.Format("truck_no LIKE '%{0}%' OR plate_no LIKE '%{0}%' ", GetEscapedString(truckOrPlateNum));
			}

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				Truck item = new Truck();
				FillTruckData(item, reader);
				items.Add(item);
			}

			Logger.Info(LogSource, string.Format("GetTruckList: \"{0}\" returns {1} items.", truckOrPlateNum, items.Count));
			return items;
		}

		/// <summary>
		/// Sends a truck's tare weight through the same action used for trailers, identified by
		/// plate and truck number. Error handling is the same as for trailers.
		/// </summary>
		public void UpdateTruckTareWeight(Truck truck)
		{
			Logger.Info(LogSource, string.Format("Uploading Truck: {0}", truck));
			string param = string.Format("PlateNumber={0}&TruckNumber={1}&TareWeight={2}&TareDate={3}&TareExpiryDate={4}",
				GetEscapedString(truck.PlateNumber),
				GetEscapedString(truck.TruckNumber),
				truck.TareWeightInKg,
				truck.TareWeightDate.HasValue ? truck.TareWeightDate.Value.ToString("dd/MM/yyyy") : string.Empty,
				truck.TareWeightExpiryDate.HasValue ? truck.TareWeightExpiryDate.Value.ToString("dd/MM/yyyy") : string.Empty
			);

			string cmd = CustomActions.SaveTareWeight;
			Logger.Info(LogSource, string.Format("Calling custom API: {0}, params=\"{1}\"", cmd, param));
			try
			{
				Api api = CreateApiWithCredentials();
				string result = api.ExecuteRaw(cmd, param, "POST");
				JObject json = (JObject)ParseJson(result);
				string error = Convert.ToString(json["error"]);
				if (!string.IsNullOrEmpty(error))
				{
					Logger.Error(LogSource, string.Format("Server returned an error when updating truck \"{0}\" tare weight: {1}", truck.TruckNumber, error));
					throw new ApplicationException(error);
				}

				Logger.Info(LogSource, string.Format("Truck \"{0}\" tare weight updated succ.", truck.TruckNumber));
			}
			catch (DalvariaApi.ApiException ex)
			{
				throw new ApplicationException(GetDetailErrorMessage(ex), ex);
			}
		}

		/// <summary>
		/// Creates one vehicle record with number, plate, class, weight limit, customer and
		/// container types. No tare weight is sent. API failures become ApplicationException
		/// carrying the detailed message.
		/// </summary>
		public void CreateNewTruck(Truck truck)
		{
			Logger.Info(LogSource, string.Format("Saving new truck: {0}", truck));
			Record rec = new Record();
			rec.Add("truck_no", truck.TruckNumber);
			rec.Add("plate_no", truck.PlateNumber);
			rec.Add("class", truck.Class);
			rec.Add("MaximumWeight", truck.GrossMassLimitInTonne);
			rec.Add("cust_number", truck.CustomerNumber);
			rec.Add("container_type", truck.ContainerTypes);

			RecordSet recSet = new RecordSet();
			recSet.Add(rec);
			try
			{
				Api api = CreateApiWithCredentials();

				EntitySchema schema = GetEntitySchema(api, StandardEntities.Vehicle);
				ApiUpdate update = api.CreateCreate(schema, recSet);

				try
				{
					update.Execute();
				}
				catch (DalvariaApi.ApiException ex)
				{
					throw new ApplicationException(GetDetailErrorMessage(ex), ex);
				}

				Logger.Info(LogSource, string.Format("Truck \"{0}\" saved succ.", truck.TruckNumber));
			}
			catch (DalvariaApi.ApiException ex)
			{
				throw new ApplicationException(GetDetailErrorMessage(ex), ex);
			}
		}

		private static string GetEscapedString(string s)
		{
			// Blank input is returned unchanged, whether null, empty or whitespace.
			if (string.IsNullOrWhiteSpace(s)) return s;

			// Do standard MySQL escaping here
			// See: http://dev.mysql.com/doc/refman/5.5/en/string-literals.html
			s = s.Replace("\\", "\\\\");
			// For example, O'Brien becomes O''Brien and a\b becomes a\\b. The LIKE wildcards % and
			// _ pass through, so search text containing them still matches as a pattern.
			s = s.Replace("'", "''");

			return s;
		}

		/// <summary>
		/// Copies a booking row and its tip_fee JSON into the model and returns the same object.
		/// Customer data comes from the service-address columns. The service function comes from
		/// the session's service types, so CurrentSession must be set; an unmatched type leaves the
		/// default.
		/// </summary>
		private Booking FillInBookingData(Booking booking, ResultSet reader)
		{
			booking.Id = System.Convert.ToString(reader["$id"]);
			booking.TruckNumber = System.Convert.ToString(reader["truck_no"]);
			booking.TransNum = System.Convert.ToInt32(reader["trans_no"]);
			booking.TransSeqNum = System.Convert.ToInt32(reader["trans_seq_no"]);
			booking.TransStatus = System.Convert.ToString(reader["status"]);
			booking.LastUpdatedTime = System.Convert.ToDateTime(reader["update_timestamp"]);
			booking.TransDate = System.Convert.ToDateTime(reader["trans_date"]);
			booking.ServiceCode = System.Convert.ToString(reader["serv_code"]);
			booking.ServiceType = System.Convert.ToString(reader["serv_type"]);
			booking.ContainerType = System.Convert.ToString(reader["container_type"]);
			booking.WasteType = System.Convert.ToString(reader["waste_type"]);
			booking.TipFee = System.Convert.ToString(reader["tip_fee"]);

			// Tip-fee text that is missing or not JSON is only logged as a warning. TicketNum and
			// the weight fields then keep their defaults.
			try
			{
				JObject json = JObject.Parse(booking.TipFee);
				booking.TicketNum = System.Convert.ToString(json["ticket_number"]);
				if (booking.TicketNum == null)
				{
					booking.TicketNum = string.Empty;
				}

				booking.Weight = System.Convert.ToDecimal(json["weight"]);
				booking.WeightUom = System.Convert.ToString(json["weight_unit"]);
			}
			catch (Exception e)
			{
				GenLib.Utils.Logger.Warn(LogSource, string.Format("Unable to get tip_fee data from booking#{0}: {1}", booking.Id, e.Message));
			}

			Customer customer = new Customer();
			customer.CustomerNumber = System.Convert.ToDecimal(reader["customer"], _defaultCultureInfo);
			customer.Name = System.Convert.ToString(reader["serv_name"]);
			customer.AddressLine1 = System.Convert.ToString(reader["serv_addr_1"]);
			customer.AddressLine2 = System.Convert.ToString(reader["serv_addr_2"]);
			customer.City = System.Convert.ToString(reader["serv_city"]);
			customer.State = System.Convert.ToString(reader["serv_state"]);
			customer.PostalCode = System.Convert.ToString(reader["serv_zip"]);

			booking.CustomerNumber = customer.CustomerNumber;
			booking.CustomerName = customer.Name;
			booking.CustomerAddress = customer.GetFormatedAddress();
			booking.ServCountry = System.Convert.ToString(reader["serv_country"]);
			booking.ServState = System.Convert.ToString(reader["serv_state"]);
			booking.ServCity = System.Convert.ToString(reader["serv_city"]);
			booking.ServZipCode = System.Convert.ToString(reader["serv_zip"]);

			string po = System.Convert.ToString(reader["po_no"]).Trim().ToUpper();
			if (po == "REQUIRED")
			{
				booking.PurchaseOrderRequired = true;
				booking.PurchaseOrderNum = string.Empty;
			}
			else
			{
				booking.PurchaseOrderRequired = false;
				booking.PurchaseOrderNum = po;
			}

			booking.RemovedBinIDs = System.Convert.ToString(reader["removal_serial_no"]);
			booking.SiteNumber = System.Convert.ToString(reader["site_number"]);
			// A run batch starting with "LANDFILL", in any letter case, marks a booking generated
			// from a landfill ticket.
			booking.GeneratedFromLandfillTicket = System.Convert.ToString(reader["run_gen_batch"]).ToUpper().StartsWith("LANDFILL");
			booking.ScheduledWeightAmount = System.Convert.ToSingle(reader["containers"]);
			booking.ScheduledWeightTolerance = System.Convert.ToSingle(reader["weight_tolerance"]);

			ServiceType serviceType = CurrentSession.ServiceTypes.Find((x) => { return string.Equals(x.Id, booking.ServiceType); });
			if (serviceType != null)
			{
				booking.ServiceFunction = serviceType.ServiceFunction;
			}

			return booking;
		}

		/// <summary>
		/// Returns open bookings whose transaction date lies in the inclusive date range,
		/// optionally for one truck, newest transaction first. It fetches at most 1000 rows and
		/// does not page.
		/// </summary>
		public List<Booking> GetBookingListByTruck(string truckNumber, DateTime startDate, DateTime endDate)
		{
			List<Booking> items = new List<Booking>();
			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.Booking);
			ApiQuery query = api.CreateQuery(schema);

			query.Query = string.Format("open_flag=true AND trans_date>='{0}' AND trans_date<='{1}'",
				startDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"));

			if (!string.IsNullOrEmpty(truckNumber))
			{
				query.Query += string.Format(" AND truck_no='{0}'", GetEscapedString(truckNumber));
			}

			query.Order.Add(new QueryOrder("trans_no", QueryOrderDirection.Desc));

			query.Expand.Add("tip_fee");
			query.Display = _bookingDisplayFields;
			query.Display += ",|tip_fee;" + _tipFeeDisplayFields;

			query.Count = 1000;
			query.Output = OutputFormat.Json;

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				Booking booking = new Booking();
				FillInBookingData(booking, reader);
				items.Add(booking);
			}

			return items;
		}

		/// <summary>
		/// Returns one page of up to 1000 open bookings in the date range. Pass start = null or
		/// empty for the first page and the returned nextResult for the next one. Bookings are
		/// limited to service codes in the requested operation groups. A first sync (no
		/// lastUpdated) skips void and invoiced bookings; an incremental sync takes every status
		/// changed since lastUpdated.
		/// </summary>
		public List<Booking> GetBookingList(DateTime startDate, DateTime endDate, DateTime? lastUpdated, OperationGroup operationGroup, string start, out string nextResult)
		{
			List<Booking> items = new List<Booking>();
			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.Booking);
			ApiQuery query = api.CreateQuery(schema);

			query.Query = string.Format("open_flag=true AND trans_date>='{0}' AND trans_date<='{1}'",
				startDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"));

			// Codes whose group is Unknown are always included. For example, codes A (Bulk) and B
			// (Unknown) with Bulk requested give " AND (serv_code='A' OR serv_code='B')". With no
			// matching codes, no service filter is added.
			List<ServiceCode> serviceCodes = CurrentSession.ServiceCodes.FindAll((x) => { return operationGroup.HasFlag(x.OperationGroup) || x.OperationGroup == OperationGroup.Unknown; });
			if (serviceCodes.Count > 0)
			{
				string subQuery = string.Empty;
				for (int i = 0; i < serviceCodes.Count(); i++)
				{
					ServiceCode code = serviceCodes[i];
					if (i > 0)
					{
						subQuery += " OR ";
					}

					subQuery += string.Format("serv_code='{0}'", code.Id);
				}

				query.Query += string.Format(" AND ({0})", subQuery);
			}

			if (lastUpdated.HasValue && lastUpdated.Value != DateTime.MinValue)
			{
				// Only incremental syncs include void or invoiced bookings, so they can update
				// rows already stored locally.
				query.Query += string.Format(" AND update_timestamp>='{0}'", lastUpdated.Value.ToString("s"));
			}
			else
			{
				// Only no timestamp, this is intitial sync we ignore voided/invoiced bookings
				query.Query += string.Format(" AND status!='V' AND status!='I'");
			}

			query.Order.Add(new QueryOrder("trans_no", QueryOrderDirection.Desc));

			query.Expand.Add("tip_fee");
			query.Display = _bookingDisplayFields;
			query.Display += ",|tip_fee;" + _tipFeeDisplayFields;

			query.Start = start;
			query.Count = 1000;
			query.Output = OutputFormat.Json;

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				Booking booking = new Booking();
				FillInBookingData(booking, reader);
				items.Add(booking);
			}

			nextResult = reader.NextResult;

			return items;
		}

		/// <summary>
		/// Returns null when the number does not split into transaction numbers, when no row
		/// matches, or when any exception occurs; exceptions are logged as warnings and never
		/// thrown.
		/// </summary>
		public Booking GetBooking(string bookingNum)
		{
			int transNum, transSeqNum;
			if (!Booking.GetTransNumsFromBookingNum(bookingNum, out transNum, out transSeqNum))
			{
				return null;
			}

			Booking booking = null;
			try
			{
				Api api = CreateApiWithCredentials();

				EntitySchema schema = GetEntitySchema(api, StandardEntities.Booking);
				ApiQuery query = api.CreateQuery(schema);

				query.Query = string.Format("$id='{0}'", GetEscapedString(bookingNum));

				query.Expand.Add("tip_fee");
				query.Display = _bookingDisplayFields;
				query.Display += ",|tip_fee;" + _tipFeeDisplayFields;
				query.Output = OutputFormat.Json;

				ResultSet reader = ExecuteReader(query);

				if (reader.Next())
				{
					booking = new Booking();
					FillInBookingData(booking, reader);
				}
			}
			catch (Exception e)
			{
				GenLib.Utils.Logger.Warn(LogSource, string.Format("GetBooking error:{0}", e.Message));
			}

			return booking;
		}

		/// <summary>
		/// Returns at most 10 route summaries for the truck within the inclusive date range.
		/// </summary>
		public List<RouteSummary> GetRouteSummaryList(string truckNumber, DateTime startDate, DateTime endDate)
		{
			List<RouteSummary> items = new List<RouteSummary>();
			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.RouteSummary);
			ApiQuery query = api.CreateQuery(schema);

			query.Query = string.Format("truck_no='{0}' AND route_date>='{1}' AND route_date<='{2}'",
				GetEscapedString(truckNumber), startDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"));

			query.Display = "truck_no,route_date,route_no,serv_code";

			query.Count = 10;

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				RouteSummary item = new RouteSummary();
				item.Id = System.Convert.ToString(reader["$id"]);
				item.TruckNumber = System.Convert.ToString(reader["truck_no"]);
				item.RouteNumber = System.Convert.ToString(reader["route_no"]);
				item.RouteDate = System.Convert.ToDateTime(reader["route_date"]);
				item.ServiceCode = System.Convert.ToString(reader["serv_code"]);
				items.Add(item);
			}

			return items;
		}

		/// <summary>
		/// Loads active waste inventory rows and builds a sub-location vendor id for each.
		/// </summary>
		public List<WasteInventory> GetWasteInventory()
		{
			List<WasteInventory> items = new List<WasteInventory>();

			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.WasteIventory);
			ApiQuery query = api.CreateQuery(schema);

			query.Query = string.Format("Active='true'");

			// We use bravobex output for now, because API returns too many redundant data in xml format.
			// We need 'Waste_Type' and 'Vendor_No' here, the http base query should be: 'waste_type(vendor_no|capacity|capacity_warning|stock|UOM|Active)'
			query.Output = OutputFormat.Bravobex;

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				WasteInventory item = new WasteInventory();
				item.Id = System.Convert.ToString(reader["$id"]);
				item.SiteId = System.Convert.ToString(reader["vendor_no"]);
				item.WasteTypeCode = System.Convert.ToString(reader["waste_type"]);
				decimal sublocation;
				sublocation = 0;
				// A positive sub-location is appended to the site as thousandths. Site "12" with
				// sub-location 5 gives "12.005", and 250 gives "12.25". Zero, negative or
				// unparsable values keep the site id.
				if (Decimal.TryParse(System.Convert.ToString(reader["SubLocation"]), out sublocation) && sublocation > 0)
				{
					item.SubLocationVendorId = string.Format("{0}{1}", item.SiteId, (sublocation / 1000).ToString(".###"));
				}
				else
				{
					item.SubLocationVendorId = item.SiteId;
				}

				item.Capacity = System.Convert.ToDecimal(reader["Capacity"]);
				item.CapacityWarningPercent = System.Convert.ToInt32(reader["CapacityWarning"]);
				item.Stock = System.Convert.ToDecimal(reader["Stock"]);
				item.Uom = System.Convert.ToString(reader["UOM"]);
				item.Active = System.Convert.ToBoolean(reader["Active"]);
				items.Add(item);
			}

			return items;
		}

		#endregion

		#region Ext Drivers

		/// <summary>
		/// Maps one external driver row. The "$id" must convert to an integer.
		/// </summary>
		private static ExtDriver CreateExtDriver(ResultSet reader)
		{
			ExtDriver ext = new ExtDriver();
			ext.Id = System.Convert.ToInt32(reader["$id"]);
			ext.Banned = System.Convert.ToBoolean(reader["banned"]);
			ext.BannedReason = System.Convert.ToString(reader["banned_reason"]);
			ext.Company = System.Convert.ToString(reader["company"]);
			ext.FirstName = System.Convert.ToString(reader["first_name"]);
			ext.LastName = System.Convert.ToString(reader["last_name"]);
			ext.MidName = System.Convert.ToString(reader["middle_name"]);
			ext.Mobile = System.Convert.ToString(reader["mobile"]);
			ext.LinkedTrucks = System.Convert.ToString(reader["linked_trucks"]);

			return ext;
		}
		private List<int> FindExtDriverIdByTruckNum(string truckNum)
		{
			List<int> extDriverIds = new List<int>();

			Api api = CreateApiWithCredentials();
			EntitySchema schema = GetEntitySchema(api, StandardEntities.ExtDriverInduction);
			ApiQuery search = api.CreateQuery(schema);
			search.Query = string.Format("(plate_no LIKE '%{0}%') AND latest=true AND vendor_no={1}", GetEscapedString(truckNum), Program.InstallationSettings.SiteNumber);

			ResultSet reader = ExecuteReader(search);
			while (reader.Next())
			{
				int driverId = System.Convert.ToInt32(reader["driver_id"]);
				extDriverIds.Add(driverId);
			}

			extDriverIds = extDriverIds.Distinct().ToList<int>();

			Logger.Info(LogSource, string.Format("Found {0} driver inductions by truck num \"{1}\".", extDriverIds.Count, truckNum));

			return extDriverIds;
		}

		/// <summary>
		/// Searches external drivers by the non-blank criteria combined with AND, each a contains
		/// match. With no criteria, no condition is set and the query returns the unfiltered driver
		/// list. When incInductions is true, one extra query fetches this site's latest inductions
		/// for all found drivers and attaches each to its driver.
		/// </summary>
		public List<ExtDriver> FindExtDrivers(ExtDriverSearchParams param, bool incInductions = true)
		{
			List<ExtDriver> drivers = new List<ExtDriver>();

			string firstName = param.FirstName;
			string lastName = param.LastName;
			string phoneNum = param.PhoneNum;
			string truckNum = param.TruckNum;

			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.ExtDriver);
			ApiQuery query = api.CreateQuery(schema);

			List<string> conditions = new List<string>();

			Logger.Info(LogSource, string.Format("FindExtDrivers: firstName=\"{0}\", lastName=\"{1}\", phoneNum=\"{2}\", truckNum=\"{3}\"", firstName, lastName, phoneNum, truckNum));

			if (!string.IsNullOrWhiteSpace(firstName))
			{
				conditions.Add(string.Format("(first_name LIKE '%{0}%')", GetEscapedString(firstName)));
			}

			if (!string.IsNullOrWhiteSpace(lastName))
			{
				conditions.Add(string.Format("(last_name LIKE '%{0}%')", GetEscapedString(lastName)));
			}

			if (!string.IsNullOrWhiteSpace(phoneNum))
			{
				conditions.Add(string.Format("(mobile LIKE '%{0}%')", GetEscapedString(phoneNum)));
			}

			if (!string.IsNullOrWhiteSpace(truckNum))
			{
				conditions.Add(string.Format("(linked_trucks LIKE '%{0}%')", GetEscapedString(truckNum)));
			}

			if (conditions.Count > 0)
			{
				query.Query = string.Join(" AND ", conditions);
			}

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				ExtDriver d = CreateExtDriver(reader);
				drivers.Add(d);
			}

			Logger.Info(LogSource, string.Format("Found {0} drivers.", drivers.Count));

			if (incInductions)
			{
				// Fill in the inductions by driver Ids
				IEnumerable<int> driverIds = drivers.Select((x) => { return x.Id; });

				// A single batched query replaces one induction query per driver, and an empty
				// driver list makes no server call.
				List<ExtDriverInduction> inductions = GetExtDriverInductions(driverIds);
				foreach (ExtDriverInduction induction in inductions)
				{
					ExtDriver d = drivers.Find((x) => { return x.Id == induction.DriverId; });
					if (d != null)
					{
						d.Inductions.Add(induction);
					}
				}
			}

			return drivers;
		}
		/// <summary>
		/// The condition driver_id&gt;=0 is used to select every driver.
		/// </summary>
		public List<ExtDriver> GetAllExtDrivers()
		{
			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.ExtDriver);
			ApiQuery query = api.CreateQuery(schema);
			query.Query = "driver_id>=0";

			ResultSet reader = ExecuteReader(query);
			List<ExtDriver> drivers = new List<ExtDriver>();
			while (reader.Next())
			{
				drivers.Add(CreateExtDriver(reader));
			}

			return drivers;
		}
		public ExtDriver GetExtDriver(int id)
		{
			// Ids of 0 or less return null without a server call.
			if (id <= 0)
			{
				return null;
			}

			Api api = CreateApiWithCredentials();
			EntitySchema schema = GetEntitySchema(api, StandardEntities.ExtDriver);
			ApiQuery query = api.CreateQuery(schema);
			query.Query = string.Format("driver_id={0}", id);

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				// Only the first row is used. Its latest inductions for this site come from a
				// second query.
				ExtDriver d = CreateExtDriver(reader);
				List<ExtDriverInduction> inductions = GetExtDriverInductions(new int[] { id });
				if (inductions != null)
				{
					d.Inductions.AddRange(inductions);
				}

				return d;
			}

			return null;
		}

		/// <summary>
		/// Find driver inductions by driver IDs
		/// </summary>
		/// <param name="driverIds"></param>
		/// <returns></returns>
		public List<ExtDriverInduction> GetExtDriverInductions(IEnumerable<int> driverIds, bool latestOnly = true)
		{
			// Returns inductions for the given drivers at this site only, and only the latest ones
			// unless latestOnly is false. Null or empty input returns an empty list without a
			// server call.
			List<ExtDriverInduction> items = new List<ExtDriverInduction>();
			if (driverIds == null || driverIds.Count() == 0)
			{
				return items;
			}

			string ids = string.Join<int>(",", driverIds);
			Logger.Info(LogSource, string.Format("GetExtDriverInductions: ids=\"{0}\", latestOnly={1}", ids, latestOnly));

			Api api = CreateApiWithCredentials();
			EntitySchema schema = GetEntitySchema(api, StandardEntities.ExtDriverInduction);
			ApiQuery query = api.CreateQuery(schema);
			query.Query = string.Format("driver_id IN ({0}) AND vendor_no={1}", ids, Program.InstallationSettings.SiteNumber);

			if (latestOnly)
			{
				query.Query += " AND latest=true";
			}

			ResultSet reader = ExecuteReader(query);
			while (reader.Next())
			{
				ExtDriverInduction item = new ExtDriverInduction();
				item.Id = System.Convert.ToString(reader["$id"]);
				item.DriverId = System.Convert.ToInt32(reader["driver_id"]);
				item.Banned = System.Convert.ToBoolean(reader["banned"]);
				item.Suspended = System.Convert.ToBoolean(reader["suspended"]);
				item.Latest = System.Convert.ToBoolean(reader["latest"]);
				item.SiteNum = System.Convert.ToDecimal(reader["vendor_no"]);
				item.InductionDate = System.Convert.ToDateTime(reader["induction_date"]);

				// The columns level1_offences to level3_offences fill OffencesByLevel[0] to [2].
				for (int i = 0; i < 3; ++i)
				{
					item.OffencesByLevel[i] = System.Convert.ToInt32(reader[string.Format("level{0}_offences", i + 1)]);
				}

				item.TermsExplained = System.Convert.ToString(reader["terms_explained"]);

				items.Add(item);
			}

			Logger.Info(LogSource, string.Format("Found {0} inductions.", items.Count));
			return items;
		}

		public void LinkExtDriverWithTrucks(int driverId, List<string> truckNums)
		{
			// Driver id 0 or a null list does nothing. An empty list is still sent and clears
			// every linked truck.
			if (driverId == 0 || truckNums == null)
			{
				return;
			}

			Record rec = new Record();
			rec.Add("$id", driverId.ToString());
			// Truck numbers are stored as one comma-separated string, which FindExtDrivers
			// searches with a contains match.
			rec.Add("linked_trucks", truckNums == null || truckNums.Count == 0 ? string.Empty : string.Join(",", truckNums));
			RecordSet recSet = new RecordSet();
			recSet.Add(rec);
			Api api = CreateApiWithCredentials();

			EntitySchema schema = GetEntitySchema(api, StandardEntities.ExtDriver);
			ApiUpdate update = api.CreateUpdate(schema, recSet);
			try
			{
				update.Execute();
			}
			catch (DalvariaApi.ApiException ex)
			{
				string details = GetDetailErrorMessage(ex);
				CrashReporter.TrackEvent(string.Format("LinkExtDriverWithTrucks failed: {0}", details));
				throw new ApplicationException(details, ex);
			}
		}


		#endregion

		#region DalvariaApi.Api GUIDs
		/// <summary>
		/// Entity paths passed to GetEntitySchema. The same strings are the table keys in the
		/// GetSystemTables response that Login parses.
		/// </summary>
		private static class StandardEntities
		{
			public static readonly string SystemBranch = "system/branch";
			public static readonly string SystemStandard = "system/standard";
			public static readonly string ServiceCode = "system/service_code";
			public static readonly string ServiceType = "system/service_type";
			public static readonly string Containter = "container/container";
			public static readonly string WasteType = "waste_type/waste_type";
			public static readonly string NoteType = "note/note_type";
			public static readonly string Vendor = "system/vendor";
			public static readonly string VendorDisposalRate = "system/vendor_disposal_rate";
			public static readonly string TicketMaster = "landfill/booking";
			public static readonly string Vehicle = "vehicle/vehicle";
			public static readonly string VehicleTrailer = "vehicle/vehicle_trailer";
			public static readonly string VehicleClass = "vehicle_class";
			public static readonly string Customer = "customer/customer";
			public static readonly string CustomerService = "customer/service";
			public static readonly string Booking = "booking/booking";
			public static readonly string RouteSummary = "vehicle/route_summary";
			public static readonly string WasteIventory = "system/waste_inventory";

			public static readonly string ExtDriver = "landfill/external_driver";
			public static readonly string ExtDriverInduction = "landfill/external_driver_induction";
		}


		/// <summary>
		/// Custom action names passed to ExecuteRaw.
		/// </summary>
		private static class CustomActions
		{
			public static readonly string GetSystemTable = "actions/GetSystemTables";
			public static readonly string GetSequence = "actions/GetNextUniqueSeqNum";
			public static readonly string SaveTareWeight = "actions/SaveTareWeight";
			public static readonly string GetSuburb = "actions/GetSuburb";
			public static readonly string GetWeighbridgePrices = "actions/GetWeighbridgePrices";
			public static readonly string GetOutstandingCredit = "actions/GetOutstanding";
			public static readonly string SaveWeighbridgeTicket = "actions/Weighbridge";
			public static readonly string UploadFile = "actions/upload_file";
		}
		#endregion
	}

}
