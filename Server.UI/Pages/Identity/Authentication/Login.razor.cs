/*
 * Server-rendered sign-in page that checks a user's name, active flag and subscription before
 * trying a password sign-in through ASP.NET Core Identity. OnSubmit runs these checks in order,
 * sets a localized errorMessage and returns at the first one that fails, so the password is
 * checked only for active users who pass the subscription rule. A successful sign-in redirects to
 * a return URL kept inside the app's own base URI, with a culture query added. A two-factor result
 * sends a code through the mediator and moves the user on to the two-factor page.
 */
namespace Telridor.VelteVio.Server.UI.Pages.Identity.Authentication;

[Layout(typeof(AuthenticationLayout))]
[Route(Login.PageUrl)]
public partial class Login
{
    private Microsoft.AspNetCore.Authentication.AuthenticationScheme[] externalLogins = [];
    public const string PageUrl = "/pages/authentication/login";
    private string? errorMessage;
    private string _title = "Sign In";

    /// <summary>
    /// Posted form fields are bound into Input on submit, and the initializer gives the first GET
    /// render empty values to show.
    /// </summary>
    [SupplyParameterFromForm] private InputModel Input { get; set; } = new() { UserName = "", Password = "", RememberMe = false };

    /// <summary>
    /// On success this value is filtered through GetLocalReturnUrl, but it is passed unchanged to
    /// the two-factor page.
    /// </summary>
    [SupplyParameterFromQuery] private string? ReturnUrl { get; set; }

    [CascadingParameter] private Microsoft.AspNetCore.Http.HttpContext HttpContext { get; set; } = default!;

    [Inject] private ILinkSubscriptionService LinkSubscriptionsService { get; set; } = default!;
    [Inject] private ISubscriptionService SubscriptionsService { get; set; } = default!;
    [Inject] private IdentityRedirectManager RedirectManager { get; set; } = default!;
    [Inject] private Microsoft.AspNetCore.Identity.SignInManager<ApplicationUser> SignInManager { get; set; } = default!;
    [Inject] private IStringLocalizer<Login> L { get; set; } = default!;
    [Inject] private Microsoft.AspNetCore.Identity.UserManager<ApplicationUser> UserManager { get; set; } = default!;
    [Inject] private ILogger<Login> Logger { get; set; } = default!;
    [Inject] private DialogServiceHelper DialogServiceHelper { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IMapper Mapper { get; set; } = default!;
    [Inject] private IScopedMediator Mediator { get; set; } = default!;
    [Inject] private Microsoft.JSInterop.IJSRuntime JS { get; set; } = default!;
    [Inject] private IValidationService Validator { get; set; } = default!;
    [Inject] private IAuthorizationService AuthService { get; set; } = default!;
    [Inject] private IConfiguration Config { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IApplicationSettings ApplicationSettings { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        _title = L["Sign In"];
        // The sign-out runs only on GET, so it happens when the page first loads and not again
        // when the form is posted back.
        if (HttpContext is not null && HttpMethods.IsGet(HttpContext.Request.Method))
        {
            // Clear the existing external cookie to ensure a clean login process
            await HttpContext.SignOutAsync(IdentityConstants.ExternalScheme);
        }
   
    }

    private string GetLocalReturnUrl(string? returnUrl)
    {
        if (string.IsNullOrEmpty(returnUrl))
        {
            return "/";
        }

        var baseUri = new Uri(Navigation.BaseUri);
        if (Uri.TryCreate(baseUri, returnUrl, out var target)
            && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
            && baseUri.IsBaseOf(target))
        {
            return target.AbsoluteUri;
        }

        return "/";
    }

    /// <summary>
    /// The redirect target goes in the blazor-enhanced-nav-redirect-location header and the status
    /// is set to 200 rather than to a 3xx code.
    /// </summary>
    private void RedirectTo(string redirectionUrl)
    {
        ArgumentNullException.ThrowIfNull(HttpContext, nameof(HttpContext));
      
            HttpContext.Response.Headers.Append("blazor-enhanced-nav-redirect-location", redirectionUrl);
            HttpContext.Response.StatusCode = StatusCodes.Status200OK;
    }

    public async Task OnSubmit()
    {
        ApplicationUser? user = await UserManager.FindByNameAsync(Input.UserName);
        if (user == null)
        {
            errorMessage = L["Error: Invalid login attempt."];
            return;
        }

        if (!user.IsActive)
        {
            errorMessage = L["Error: Your account is inactive. Please contact support."];
            return;
        }

        // With a link subscription, the renewal check runs for every type except Kube_Agent.
        // Without one, only the user named administrator, compared case-insensitively, may go on.
        var sub = LinkSubscriptionsService.GetLinkSubscriptionByUserIdAsync(user.Id);

        if (sub != null)
        {
            if (sub.Subscription.Type != SubscriptionType.Kube_Agent)
            {
                var sub_IsExpaired = await LinkSubscriptionsService.CheckIfSubscriptionIsRenewed(user.Id);
                // A false result stops the login, and the message depends on whether the
                // subscription is a free trial.
                if (!sub_IsExpaired)
                {
                    if (sub.Subscription.Type == SubscriptionType.FreeTrial)
                    {
                        errorMessage = L["Error: Your free trial Subscription is expaired. Please contact support to get subscription."];
                        return;
                    }
                    else
                    {
                        errorMessage = L["Error: Your account Subscription is expaired. Please contact support to renew subscription."];
                        return;
                    }
                }
            }
        }
        else
        {
            if (user.UserName.ToLower() != "administrator")
            {
                errorMessage = L["Error: Your are not Subscription. Please contact Administrator to get subscription."];
                return;
            }
        }

        // Each failed password counts toward Identity's lockout, which is why IsLockedOut is
        // handled below.
        var result = await SignInManager.PasswordSignInAsync(Input.UserName, Input.Password, Input.RememberMe, lockoutOnFailure: true);
        if (result.Succeeded)
        {
            Logger.LogInformation("{UserName} has logged in.", Input.UserName);
            var userLanguageCode = user.LanguageCode ?? "en-US";
            var redirectUrlWithCulture = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(GetLocalReturnUrl(ReturnUrl), "culture", userLanguageCode);
            RedirectTo(redirectUrlWithCulture);
        }
        else if (result.RequiresTwoFactor)
        {
            // The user is read back from the two-factor state that PasswordSignInAsync just set
            // up. A token is then made with the default email provider and published with the
            // user's email and name.
            ApplicationUser factorUser = await SignInManager.GetTwoFactorAuthenticationUserAsync()
                ?? throw new InvalidOperationException("Unable to load two-factor authentication user.");
            var token = await UserManager.GenerateTwoFactorTokenAsync(factorUser, TokenOptions.DefaultEmailProvider);

            await Mediator.Publish(new SendFactorCodeNotification(factorUser.Email ?? string.Empty,
                factorUser.UserName ?? string.Empty, token));

            // The return URL and the remember-me choice are passed along so that the two-factor
            // page can finish the sign-in the same way.
            RedirectManager.RedirectTo("/pages/authentication/loginwith2fa",
                new Dictionary<string, object?> { ["returnUrl"] = ReturnUrl, ["rememberMe"] = Input.RememberMe });
        }
        else if (result.IsLockedOut)
        {
            Logger.LogWarning("{UserName} has locked out.", Input.UserName);
            RedirectManager.RedirectTo("/pages/authentication/lockout");
        }
        else if (result.IsNotAllowed)
        {
            errorMessage = L["Error: Your account is not allowed to log in. Please ensure your account has been activated and you have completed all required steps."];
        }
        else
        {
            errorMessage = L["Error: Invalid login attempt."];
        }
    }

    public sealed class InputModel
    {
        [Required(ErrorMessage = "User name cannot be empty")]
        [StringLength(100, ErrorMessage = "Name length can't be more than 100.")]
        public string UserName { get; set; } = "";

        [Required(ErrorMessage = "Password cannot be empty")]
        [StringLength(30, ErrorMessage = "Password must be at least 6 characters long.", MinimumLength = 6)]
        public string Password { get; set; } = "";


        public bool RememberMe { get; set; } = true;
    }

    /// <summary>
    /// A null date gives 0. Otherwise the local time elapsed since the date is cut down to whole
    /// days, so 2.9 days gives 2.
    /// </summary>
    private int GetElapsedDays(DateTime? linkeddate)
    {
        if (linkeddate == null)
        {
            return 0;
        }

        TimeSpan? elapsedTime = (DateTime.Now - linkeddate);
        return (int)elapsedTime!.Value.TotalDays;
    }
}
