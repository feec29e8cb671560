/*
 * Drives one session with the EFT-Client over its asynchronous IP interface: connecting, sending a
 * purchase or cash-out request and reading responses until the final transaction response, and
 * opening the terminal control panel. The client object is created in the constructor and released
 * by Dispose. Callers in this document connect with DoConnectAsync first and then issue one
 * request. Notifications and dialogs raised along the way are only written to the log, while
 * receipt text and the transaction response are gathered into a TransactionResult.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Text;
using PCEFTPOS.EFTClient.IPInterface;
using WeighbridgeModule.Config.PaymentTerminal;

namespace WeighbridgeModule.Model.PaymentTerminal.PCEFTPOS
{
    using GenLib.Utils;

    internal class EftClientWrapper : IDisposable
    {
        private static readonly string LogSource = "EftClientWrapper";

        public enum ConnectedStatus
        {
            Connected,
            Disconnected
        }

        /// <summary>
        /// Category written into the notification log line.
        /// </summary>
        enum NotificationType
        {
            Normal,
            Error,
            Success
        }

        public PcEftPOSSettings Settings { get; internal set; }

        #region Fields
        /// <summary>
        /// Set to null by Dispose; EnsureNotDisposed treats null as disposed.
        /// </summary>
        private IEFTClientIPAsync _eft;
        private CancellationTokenSource _ct;
        private bool _requestInProgress;
        #endregion

        #region Ctor

        public EftClientWrapper(PcEftPOSSettings settings)
        {
            Settings = settings;

            _eft = new EFTClientIPAsync();
            // Forwards the library's own log messages, with their level, to Logger.
            _eft.OnLog += _eft_OnLog;
        }
        #endregion

        #region Events
        private void _eft_OnLog(object sender, LogEventArgs e)
        {
            Logger.Info(LogSource, string.Format("EFT Log: [{0}] {1}", e.LogLevel, e.Message));
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Disconnects before disposing the client, detaches the log handler and nulls the field. A
        /// second Dispose then does nothing, and later calls to DoConnectAsync or
        /// DoTransactionAsync throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            Logger.Info(LogSource, string.Format("Disposing EftClientWrapper object."));

            if (_eft != null)
            {
                _eft.Disconnect();
                ((IDisposable)_eft).Dispose();
                _eft.OnLog -= _eft_OnLog;

                _eft = null;
            }
        }
        #endregion

        #region Privates

        private void EnsureNotDisposed()
        {
            if (_eft == null)
            {
                // The message names this class and its hash code as eight hex digits.
                throw new ObjectDisposedException(string.Format("{0} (Hash#{1:X8}", nameof(EftClientWrapper), this.GetHashCode()));
            }
        }

        #region UI

        /// <summary>
        /// Only logs: the notification type in brackets, then the three lines separated by
        /// newlines.
        /// </summary>
        private void ShowNotification(string line1, string line2, string line3, NotificationType notificationType, bool enableOkButton)
        {
            string strLog = string.Format("ShowNotification[{3}]: {0}\n{1}\n{2}", line1, line2, line3, notificationType);
            Logger.Info(LogSource, strLog);
        }

        private void HideNotification()
        {
            Logger.Info(LogSource, "HideNotification");
        }

        /// <summary>
        /// Logs the first two display lines, then a HideNotification entry.
        /// </summary>
        private void ShowDialog(string line1, string line2, bool enableOkKey, bool enableCancelKey, bool enableYesKey, bool enableNoKey, bool enableAuthKey)
        {
            string strLog = string.Format("ShowDialog: {0}\n{1}", line1, line2);
            Logger.Info(LogSource, strLog);
            HideNotification();
        }

        private void HideDialog()
        {
            Logger.Info(LogSource, "HideDialog");
        }

        #endregion

        #region connect and logon
        /// <summary>
        /// Connection failures are caught by the inner try and returned as false after an error
        /// notification, so callers see false rather than an exception. The outer catch only
        /// handles exceptions raised elsewhere in the method, logging and rethrowing them.
        /// </summary>
        public async Task<bool> DoConnectAsync()
        {
            EnsureNotDisposed();

            try
            {
                ShowNotification("CONTACTING EFT-CLIENT, PLEASE WAIT...", "", "", NotificationType.Normal, false);

                string errorMessage = "";

                bool success = false;

                try
                {
                    // Host and port come from the settings passed to the constructor.
                    success = await _eft.ConnectAsync(Settings.IpAddress, Settings.Port, false, false);
                }
                catch(Exception ex)
                {
                    success = false;
                    errorMessage = ex.Message;
                }
                

                if (success)
                {
                   HideNotification();
                }
                else
                {
                    ShowNotification("ERROR CONTACTING EFT-CLIENT", "", errorMessage, NotificationType.Error, true);
                }

                return success;

            }
            catch (Exception x)
            {
                ShowNotification("ERROR CONTACTING EFT-CLIENT", "", x.Message, NotificationType.Error, true);
                throw x;
            }
        }

        public async Task Logon(LogonType  logonType, ReceiptCutModeType cutMode, ReceiptPrintModeType printMode, bool autoApproveDialogs)
        {
        }
        #endregion

        /// <summary>
        /// Builds and writes a single request, then reads responses in a loop. Receipt responses
        /// are appended to the result, display responses are logged as dialogs, and the transaction
        /// response fills in the outcome, ids and receipt and ends the loop. If the write returns
        /// false, the result carries only the reference. Timeouts, closed connections and other
        /// errors are rethrown to the caller.
        /// </summary>
        public async Task<TransactionResult> DoTransactionAsync(string transRef, TransactionType transType, decimal amount)
        {
            EnsureNotDisposed();

            var tranResult = new TransactionResult();
            tranResult.TransactionRef = transRef;

            var eftTransaction = new EFTTransactionRequest();

            eftTransaction.TxnType = transType;
            eftTransaction.TxnRef = transRef;
            
            try
            {
                // CashOut puts the amount into AmtCash and zero into AmtPurchase, and every other
                // type does the reverse. So PurchaseCash with 80 sends AmtPurchase 80 and AmtCash
                // 0.
                eftTransaction.AmtPurchase = (eftTransaction.TxnType == TransactionType.CashOut) ? 0.00M : amount;
                eftTransaction.AmtCash = (eftTransaction.TxnType == TransactionType.CashOut) ? amount : 0.00M;

                // Thrown inside the try so the catch below logs an INVALID AMOUNT notification
                // before rethrowing; nothing has been written to the client yet.
                if ((eftTransaction.AmtPurchase < 0) || (eftTransaction.AmtCash < 0))
                {
                    throw new Exception("Amount Cannot Be Less Than 0");
                }
            }
            catch (Exception x)
            {
                ShowNotification("FAILED TO SEND TXN", "INVALID AMOUNT", x.Message, NotificationType.Error, true);

                throw x;
            }

            // Every request asks for receipts on both printers and targets the EFTPOS application.
            eftTransaction.ReceiptAutoPrint = ReceiptPrintModeType.BothPrinters;
            eftTransaction.Application = TerminalApplication.EFTPOS;

            try
            {
                if (await _eft.WriteRequestAsync(eftTransaction, "DoTransactionAsync"))
                {
                    var waitingForResponse = true;
                    do
                    {
                        EFTResponse response = null;
                        CancellationTokenSource cts = null;
                        try
                        {
                            // A new five-minute token per read limits the wait for each single
                            // response, not the whole transaction; the finally block disposes it.
                            cts = new CancellationTokenSource(new TimeSpan(0, 5, 0));// 5 Mins
                            CancellationToken token = cts.Token;


                            response = await _eft.ReadResponseAsync(token);

                            // A null response matches none of the type checks below, so it only
                            // ends the loop.
                            if (response == null)
                            {
                                waitingForResponse = false;
                            }

                            // Several receipt responses are concatenated in arrival order.
                            if (response is EFTReceiptResponse)
                            {
                                var res = OnReceipt(response as EFTReceiptResponse);
                                if (!string.IsNullOrEmpty(res))
                                {
                                    tranResult.Receipt += res;
                                }

                            }
                            else if (response is EFTDisplayResponse)
                            {
                                OnDisplay(response as EFTDisplayResponse);
                            }
                            else if (response is EFTTransactionResponse)
                            {
                                waitingForResponse = false;

                                var eftTrans = response as EFTTransactionResponse;

                                OnTransaction(eftTrans);

                                // Declined transactions record ResponseCode and ResponseText as
                                // the error; approved ones take the purchase amount from the
                                // response.
                                tranResult.Result = eftTrans.Success ? TransactionResultEnum.OkAccepted : TransactionResultEnum.Failed;
                                tranResult.Detail = eftTrans;

                                if (eftTrans.Success)
                                {
                                    tranResult.AdjustedAmountPurchase = eftTrans.AmtPurchase;
                                }
                                else
                                {
                                    tranResult.Error = string.Format("{0}: {1}", eftTrans.ResponseCode, eftTrans.ResponseText);
                                }

                                // Prefers the STAN when it is non-zero, then the RRN, then falls
                                // back to the caller's transRef.
                                if (eftTrans.Stan != 0)
                                {
                                    tranResult.TransactionId = eftTrans.Stan.ToString();
                                }
                                else if (!string.IsNullOrEmpty(eftTrans.RRN))
                                {
                                    tranResult.TransactionId = eftTrans.RRN.ToString();
                                }
                                else
                                {
                                    tranResult.TransactionId = transRef;
                                }

                                // Fallback receipt used when the client sent no printable receipt.
                                // Each value is right-aligned in 18 characters after an
                                // 8-character label, so APPROVED gets 10 leading spaces. The
                                // amount uses the current culture's currency format and comes from
                                // AdjustedAmountPurchase, which stays at its default on a declined
                                // transaction.
                                if (string.IsNullOrEmpty(tranResult.Receipt))
                                {
                                    var ix = 18;
                                    tranResult.Receipt = string.Format("PURCHASE:{7}\nDate    :{0}\nTime    :{1}\nTrnRef  :{2}\nSTAN    :{3}\nRRN     :{4}\nRESULT  :{5}\nERROR   :{6}\n---------------------------\n", 
                                        DateTime.Now.ToString("yyyy-MM-dd").PadLeft(ix, ' '), 
                                        DateTime.Now.ToString("HH:mm:ss").PadLeft(ix, ' '),
                                        string.IsNullOrWhiteSpace(eftTrans.TxnRef) ? "" : eftTrans.TxnRef.Trim().PadLeft(ix, ' '),
                                        Convert.ToString(eftTrans.Stan).PadLeft(ix, ' '),
                                        string.IsNullOrWhiteSpace(eftTrans.RRN) ? "" : eftTrans.RRN.Trim().PadLeft(ix, ' '),
                                        eftTrans.Success ? "APPROVED".PadLeft(ix, ' ') : "DECLINED".PadLeft(ix, ' '),
                                        string.IsNullOrWhiteSpace(tranResult.Error) ? "" : tranResult.Error.Trim().PadLeft(ix, ' '),
                                        tranResult.AdjustedAmountPurchase.ToString("c").PadLeft(ix, ' '));
                                }
                            }
                        }
                        catch (TaskCanceledException)
                        {
                            ShowNotification("EFT-CLIENT TIMEOUT", null, null, NotificationType.Error, true);

                            OnTerminated();

                            waitingForResponse = false;

                            throw new ApplicationException("EFT-CLIENT TIMEOUT");
                        }
                        catch (ConnectionException)
                        {
                            OnTerminated();

                            waitingForResponse = false;

                            throw new ApplicationException("Socket closed");
                        }
                        catch (Exception)
                        {
                            OnTerminated();

                            waitingForResponse = false;

                            throw;
                        }
                        finally
                        {
                            cts?.Dispose();
                        }
                    } while (waitingForResponse);
                }
                else
                {
                    ShowNotification("FAILED TO SEND TXN", "", "", NotificationType.Error, true);
                }
            }
            catch (Exception x)
            {
                ShowNotification("FAILED TO SEND TXN", x.Message, null, NotificationType.Error, true);
                throw x;
            }

            return tranResult;
        }

        /// <summary>
        /// Write failures and exceptions are only logged as notifications, never thrown.
        /// </summary>
        private async Task SendKey(EFTPOSKey key)
        {
            Logger.Info(LogSource, string.Format("Sending key: {0}", key));

            var request = new EFTSendKeyRequest();
            request.Key = key;

            try
            {
                if (!await _eft.WriteRequestAsync(request, "SendKey"))
                {
                    ShowNotification("FAILED TO SEND TXN", "", "", NotificationType.Error, true);
                }
            }
            catch (Exception x)
            {
                ShowNotification("FAILED TO SEND TXN", x.Message, null, NotificationType.Error, true);

            }
        }

        /// <summary>
        /// Clears any logged dialog, then logs OK or FAILED with the response code and text as a
        /// Success or Error notification.
        /// </summary>
        private void OnTransaction(EFTTransactionResponse r)
        {
            HideDialog();

            ShowNotification(string.Format("TRANSACTION {0}", r.Success ? "OK" : "FAILED"), string.Format("{0} {1}", r.ResponseCode, r.ResponseText), "", r.Success ? NotificationType.Success : NotificationType.Error, true);
        }

        /// <summary>
        /// Returns an empty string for pre-print receipts, so only printed receipt text reaches the
        /// result; the capacity assumes about 26 characters per line.
        /// </summary>
        private string OnReceipt(EFTReceiptResponse r)
        {
            var receipt = string.Empty;

            if (r.IsPrePrint == false)
            {
                StringBuilder sb = new StringBuilder(26 * r.ReceiptText.Length);

                foreach(var lineItem in r.ReceiptText)
                {
                    sb.AppendLine(lineItem);
                }

                receipt = sb.ToString();

            }

            return receipt;
        }

        /// <summary>
        /// Passes at most the first two display lines, using empty strings when they are missing,
        /// plus the key flags.
        /// </summary>
        private void OnDisplay(EFTDisplayResponse r)
        {
            ShowDialog(r.DisplayText.Length > 0 ? r.DisplayText[0] : "", r.DisplayText.Length > 1 ? r.DisplayText[1] : "", r.OKKeyFlag, r.CancelKeyFlag, r.AcceptYesKeyFlag, r.DeclineNoKeyFlag, r.AuthoriseKeyFlag);
        }

        private void OnTerminated()
        {

        }

        #endregion

        #region exceptions

        /// <summary>
        /// Logs the HRESULT text and message at error level.
        /// </summary>
        private void ShowError(string hr, string message )
        {
            Logger.Error(LogSource, string.Format("ShowError, hr={0}, message={1}", hr, message));
        }
        #endregion

        #region control panel
        /// <summary>
        /// Asks the client to return immediately, then waits up to five minutes for one response
        /// and discards it. Any exception is logged with its HResult through ShowError and
        /// rethrown.
        /// </summary>
        public async Task DisplayControlPanelAsync(ControlPanelType option)
        {
            try
            {
                await _eft.WriteRequestAsync(new EFTControlPanelRequest()
                {
                    ControlPanelType = option,
                    ReceiptCutMode = ReceiptCutModeType.DontCut,
                    ReceiptPrintMode = ReceiptPrintModeType.BothPrinters,
                    ReturnType = ControlPanelReturnType.Immediately
                }, "DisplayControlPanelAsync");

                using (var cts = new CancellationTokenSource(new TimeSpan(0, 5, 0)))
                {
                    CancellationToken token = cts.Token;
                    var response = await _eft.ReadResponseAsync(token);
                }

            }
            catch (Exception x)
            {
                ShowError(x.HResult.ToString(), x.Message);
                throw x;
            }
        }
        #endregion
    }
}
