/*
 * Sends a text message to one or more comma-separated phone numbers by one of two paths chosen
 * from settings. With the WebSocket QR setting "true" it only queues each cleaned and validated
 * number as a pending database row. Otherwise, when Twilio is enabled and its credentials differ
 * from placeholder values, it sends to each number through the Twilio API. A failure for one
 * number is logged and the loop moves to the next; failures outside the loops are logged and
 * rethrown. The service owns a DI scope and the database context resolved from it until Dispose.
 */
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Models;
using System.Net.WebSockets;
using Twilio;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;

using Microsoft.Extensions.DependencyInjection;
using Telridor.VelteVio.Domain.Entities;

namespace Telridor.VelteVio.Infrastructure.Services;

public class WhatsAppService : IWhatsAppService, IDisposable
{
    private readonly TwilioSettings _twilioSettings;
    private readonly ILogger<WhatsAppService> _logger;
    private WebSocket? _webSocket;
    private readonly IApplicationDbContext _context;
    /// <summary>
    /// Owned by this instance; it must outlive every use of _context, which was resolved from it.
    /// </summary>
    private readonly IServiceScope _scope;


    private string ApiUrl = "http://localhost:3000";
    private string WebSocketUrl = "ws://localhost:3001";

    public WhatsAppService(
        TwilioSettings twilioSettings,
        IServiceScopeFactory scopeFactory,
        ILogger<WhatsAppService> logger)
    {
        _twilioSettings = twilioSettings ?? throw new ArgumentNullException(nameof(twilioSettings));
        _logger = logger;
        
        // The context comes from a scope created here rather than from the caller's scope, so
        // every queued message goes through this one instance. Dispose releases the scope.
        _scope = scopeFactory.CreateScope();
        _context = _scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
    }

    /// <summary>
    /// After this the context taken from the scope should not be used, so the service must not be
    /// called once disposed.
    /// </summary>
    public void Dispose() => _scope.Dispose();

    public async Task SendWhatsAppMessageAsync(string to, string message)
    {
        try
        {
            _logger.LogInformation($"[WhatsAppService] Starting SendWhatsAppMessageAsync. To: {to}, Message length: {message?.Length ?? 0}");
            _logger.LogInformation($"[WhatsAppService] TwilioSettings - IsUseWsQr: {_twilioSettings.IsUseWsQr}, IsUseTwilio: {_twilioSettings.IsUseTwilio}");

            // The comparison lowercases the setting, so "True" or "TRUE" also select QR mode,
            // which takes precedence and never falls through to Twilio.
            if (!string.IsNullOrWhiteSpace(_twilioSettings.IsUseWsQr) && _twilioSettings.IsUseWsQr.ToLower() == "true")
            {
                _logger.LogInformation($"[WhatsAppService] Using WebSocket QR mode. Saving message to database for user: {to}");
                await SendWsMessageAsync(to, message);
                _logger.LogInformation($"[WhatsAppService] Message saved to database via WebSocket QR mode");
                return;
            }

            // Only a blank value or "false" in any case disables Twilio; any other text, such as
            // "yes", counts as enabled.
            if (string.IsNullOrWhiteSpace(_twilioSettings.IsUseTwilio) || _twilioSettings.IsUseTwilio.ToLower() == "false")
            {
                _logger.LogWarning("[WhatsAppService] Twilio is disabled (IsUseTwilio = false). Cannot send message via Twilio.");
                return;
            }

            // Placeholder values count the same as missing ones, so an unedited sample
            // configuration logs a warning instead of calling Twilio.
            if (string.IsNullOrWhiteSpace(_twilioSettings.AccountSid) || 
                string.IsNullOrWhiteSpace(_twilioSettings.AuthToken) || 
                string.IsNullOrWhiteSpace(_twilioSettings.WhatsAppNumber) ||
                _twilioSettings.AccountSid == "your_account_sid" ||
                _twilioSettings.AuthToken == "your_auth_token" ||
                _twilioSettings.WhatsAppNumber == "whatsapp:+your_twilio_number" ||
                _twilioSettings.WhatsAppNumber == "whatsapp:+your_whatsapp_number")
            {
                _logger.LogWarning("[WhatsAppService] Twilio credentials are not properly configured. Cannot send message.");
                // At most five characters of AccountSid are logged and the token is masked; an
                // AccountSid of "AC12345678" appears as "AC123...".
                _logger.LogWarning($"[WhatsAppService] AccountSid: {_twilioSettings.AccountSid?.Substring(0, Math.Min(5, _twilioSettings.AccountSid?.Length ?? 0)) ?? "null"}..., AuthToken: {(_twilioSettings.AuthToken == null ? "null" : "***")}, WhatsAppNumber: {_twilioSettings.WhatsAppNumber}");
                return;
            }

            _logger.LogInformation($"[WhatsAppService] Twilio credentials validated. Initializing Twilio client...");

            // Splitting "a, ,b" yields "a" and "b"; blank entries are dropped after trimming.
            var numbers = to.Split(',')
                            .Select(n => n.Trim())
                            .Where(n => !string.IsNullOrWhiteSpace(n))
                            .ToList();

            if (numbers.Count == 0)
            {
                _logger.LogError($"[WhatsAppService] No valid phone numbers found in the 'to' parameter.");
                return;
            }

            _logger.LogInformation($"[WhatsAppService] Sending to {numbers.Count} phone number(s): {string.Join(", ", numbers)}");

            // Sets the credentials on the static Twilio client that MessageResource.CreateAsync
            // below uses.
            TwilioClient.Init(_twilioSettings.AccountSid, _twilioSettings.AuthToken);

            foreach (var number in numbers)
            {
                try
                {
                    _logger.LogInformation($"[WhatsAppService] Sending message to: {number}");
                    
                    // Unlike the QR path, the number is not cleaned or validated here; it is only
                    // trimmed and prefixed with "whatsapp:".
                    var msg = await MessageResource.CreateAsync(
                      to: new PhoneNumber("whatsapp:" + number), 
                      from: new Twilio.Types.PhoneNumber($"whatsapp:{_twilioSettings.WhatsAppNumber}"),  
                      body: message
                    );

                    _logger.LogInformation($"[WhatsAppService] Successfully sent WhatsApp message to {number}. Message SID: {msg.Sid}, Status: {msg.Status}");
                }
                catch (Exception ex)
                {
                    // Caught per number so one failed send does not stop the rest; nothing is
                    // rethrown, so the caller cannot tell which numbers failed.
                    _logger.LogError(ex, $"[WhatsAppService] Failed to send WhatsApp message to {number}. Exception occurred.");
                }
            }
            return;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[WhatsAppService] Exception occurred in SendWhatsAppMessageAsync");
            // Rethrown so the caller sees errors from before the send loop.
            throw;
        }
    }
    /// <summary>
    /// Accepts 10 to 15 characters that parse as a long, which after cleaning means digits only;
    /// "4915112345678" passes and "12345" fails. Fifteen digits stay within long's range.
    /// </summary>
    private bool IsValidPhoneNumber(string phone)
    {
        return long.TryParse(phone, out _) && phone.Length >= 10 && phone.Length <= 15;
    }


    /// <summary>
    /// Keeps only characters for which char.IsDigit holds and '+'; "+49 (151) 123-45" becomes
    /// "+4915112345".
    /// </summary>
    private string CleanPhoneNumber(string input)
    {
        // List of characters to exclude
        char[] charsToExclude = new[] { '\u2066', '\u2069' };

        // Keep only digits and '+', without the specific characters
        return new string(input
            .Where(c => char.IsDigit(c) || c == '+')
            .Where(c => !charsToExclude.Contains(c))
            .ToArray());
    }


    /// <summary>
    /// Does not deliver anything itself: it stores one pending row per valid number. A blank
    /// recipient list or blank text logs an error and returns without writing.
    /// </summary>
    private async Task SendWsMessageAsync(
        string to,
        string txt,
        CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation($"[WhatsAppService] Starting SendWsMessageAsync. To: {to}, Message length: {txt?.Length ?? 0}");
            
            if (string.IsNullOrWhiteSpace(to))
            {
                _logger.LogError("[WhatsAppService] 'to' parameter is null or empty. Cannot send message.");
                return;
            }

            if (string.IsNullOrWhiteSpace(txt))
            {
                _logger.LogError("[WhatsAppService] Message text is null or empty. Cannot send message.");
                return;
            }

            var numbers        = to.Split(',')
                    .Select(n => n.Trim())
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .ToList();

            if (numbers.Count == 0)
            {
                _logger.LogError("[WhatsAppService] No valid phone numbers found after splitting.");
                return;
            }

            _logger.LogInformation($"[WhatsAppService] Processing {numbers.Count} phone number(s)");

            // Outer loop: iterate over each extracted number
            foreach (var number in numbers)
            {
                // Declared outside the try so the catch can reach a row that was added but failed
                // to save.
                WhatsAppMessage? whatsAppMessage = null;
                try
                {
                    _logger.LogInformation($"[WhatsAppService] Processing phone number: {number}");
                    // Clean the phone number
                    var phone = CleanPhoneNumber(number);
                    // Drops the leading '+', so "+4915112345678" is stored as "4915112345678", the
                    // digit-only form the validation below requires.
                    phone = phone.Replace("+", "").Replace("\u2066", "").Replace("\u2069", "").Trim();
                    
                    if (string.IsNullOrWhiteSpace(phone))
                    {
                        _logger.LogWarning($"[WhatsAppService] Phone number became empty after cleaning for: {number}. Skipping.");
                        continue;
                    }

                    _logger.LogInformation($"[WhatsAppService] Cleaned phone number: {phone}");
                    
                    // Validate phone number format
                    if (!IsValidPhoneNumber(phone))
                    {
                        _logger.LogError($"[WhatsAppService] Invalid phone number format: {phone}. Use the international format without + or spaces.");
                        continue;
                    }

                    _logger.LogInformation($"[WhatsAppService] Phone number validated. Creating WhatsAppMessage record...");

                    // A new row starts as "pending" with zero retries, an empty JSON array for
                    // attachments and CreatedAt in local server time.
                    whatsAppMessage = new WhatsAppMessage()
                    {
                        Number = phone,
                        Message = txt,
                        Status = "pending",
                        CreatedAt = DateTime.Now,
                        RetryCount = 0,
                        MassageAttachments = "[]"
                    };

                    _context.WhatsAppMessages.Add(whatsAppMessage);
                    // Saved one number at a time, so rows for earlier numbers stay committed when
                    // a later number fails.
                    await _context.SaveChangesAsync(cancellationToken);
                    _logger.LogInformation($"[WhatsAppService] WhatsAppMessage saved to database successfully. Number: {phone}, ID: {whatsAppMessage.Id}");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"[WhatsAppService] Failed to save message for number: {number}");
                    // The unsaved row is let go, so the next save does not try it again.
                    if (whatsAppMessage != null)
                    {
                        _context.WhatsAppMessages.Entry(whatsAppMessage).State = EntityState.Detached;
                    }
                }
            }
            
            // Logged even when some numbers were skipped as invalid or failed to save.
            _logger.LogInformation($"[WhatsAppService] SendWsMessageAsync completed successfully");
        }
        catch (Exception ex)
        {
            // Reached only for errors outside the per-number try, and rethrown to the public
            // method, which logs and rethrows again.
            _logger.LogError(ex, "[WhatsAppService] Exception occurred in SendWsMessageAsync");
            throw;
        }
    }




}
