/*
 * Lays out pages for visitors who are not signed in. It wraps the routed page in MudBlazor's RTL
 * and theme providers and a MudLayout, then uses AuthorizeView to pick what to show. Anonymous
 * visitors see a card centered on the viewport, with the logo above Body. Signed-in users see only
 * a localized notice. OnInitializedAsync reads the authentication state and sends authenticated
 * users to the site root.
 */
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.MediatorWrapper;
using Telridor.VelteVio.Server.UI.Constants;
using Telridor.VelteVio.Server.UI.Models;
using Telridor.VelteVio.Server.UI.Services;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Telridor.VelteVio.Server.UI.Components.Shared.Layout
{
    /// <summary>
    /// The markup is built in code in BuildRenderTree rather than in a Razor template, so every
    /// element and parameter is an explicit builder call.
    /// </summary>
    public class AuthenticationLayout : LayoutComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;

        [Inject]
        private IStringLocalizer<SharedResource> L { get; set; } = null!;

        [Inject]
        private DialogServiceHelper DialogServiceHelper { get; set; } = null!;

        /// <summary>
        /// This is the same service type as NavigationManager above. Only the NavigationManager
        /// property is used for redirecting here.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; } = null!;

        [Inject]
        private IMapper Mapper { get; set; } = null!;

        [Inject]
        private IScopedMediator Mediator { get; set; } = null!;

        [Inject]
        private IJSRuntime JS { get; set; } = null!;

        [Inject]
        private IValidationService Validator { get; set; } = null!;

        [Inject]
        private IAuthorizationService AuthService { get; set; } = null!;

        [Inject]
        private IConfiguration Config { get; set; } = null!;

        [Inject]
        private IDialogService DialogService { get; set; } = null!;

        [Inject]
        private ISnackbar Snackbar { get; set; } = null!;

        [Inject]
        private IApplicationSettings ApplicationSettings { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Blazor's diffing matches frames between renders by these sequence numbers. Each call
            // site keeps a fixed literal, and the numbers rise in source order, including inside
            // nested fragments. Renumbering or reusing a number would make updates match the wrong
            // frames.
            builder.OpenComponent<MudRTLProvider>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(providerContent =>
            {
                providerContent.OpenComponent<MudThemeProvider>(2);
                providerContent.AddComponentParameter(3, "Theme", Theme.ApplicationTheme());
                providerContent.CloseComponent();
                // This whitespace text node keeps its own sequence number, so it must stay between
                // the theme provider and the layout.
                providerContent.AddMarkupContent(4, "\n    ");

                providerContent.OpenComponent<MudLayout>(5);
                providerContent.AddAttribute(6, "ChildContent", (RenderFragment)(layoutContent =>
                {
                    // AuthorizeView reads the authentication state cascaded from an ancestor and
                    // renders exactly one of the two fragments below.
                    layoutContent.OpenComponent<AuthorizeView>(7);

                    // RenderFragment<AuthenticationState> is a curried lambda, state first and
                    // builder second. The state argument is not read in either branch.
                    layoutContent.AddAttribute(8, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorizedContent =>
                    {
                        notAuthorizedContent.OpenComponent<MudContainer>(9);
                        notAuthorizedContent.AddComponentParameter(10, "MaxWidth", MaxWidth.Large);
                        notAuthorizedContent.AddComponentParameter(11, "Class", "d-flex align-center");
                        // A full viewport height combined with align-center in the container's
                        // class centers the card vertically.
                        notAuthorizedContent.AddComponentParameter(12, "Style", "height: 100vh;");
                        notAuthorizedContent.AddAttribute(13, "ChildContent", (RenderFragment)(containerContent =>
                        {
                            containerContent.OpenElement(14, "div");
                            containerContent.AddAttribute(15, "class", "d-flex flex-column mud-width-full");

                            containerContent.OpenComponent<MudPaper>(16);
                            containerContent.AddComponentParameter(17, "Elevation", 25);
                            containerContent.AddComponentParameter(18, "Class", "pa-8");
                            containerContent.AddComponentParameter(19, "Width", "100%");
                            // The card fills its column but stops growing at 500px, so on wide
                            // screens it stays a fixed-width panel.
                            containerContent.AddComponentParameter(20, "MaxWidth", "500px");
                            containerContent.AddAttribute(21, "ChildContent", (RenderFragment)(paperContent =>
                            {
                                paperContent.OpenElement(22, "div");
                                paperContent.AddAttribute(23, "class", "d-flex justify-center mb-4");

                                paperContent.OpenComponent<MudIcon>(24);
                                paperContent.AddComponentParameter(25, "Icon", Theme.CustomIcons.VelteVio);
                                paperContent.AddComponentParameter(26, "Size", Size.Large);
                                // The view box and the inline size are both 200 by 49, so the logo
                                // renders at its native aspect ratio without stretching.
                                paperContent.AddComponentParameter(27, "ViewBox", "0 0 200 49");
                                paperContent.AddComponentParameter(28, "Style", "width:200px; height:49px;");
                                paperContent.CloseComponent();

                                paperContent.CloseElement();
                                paperContent.AddMarkupContent(29, "\n                            ");
                                // Body, the page routed into this layout, is rendered only in the
                                // NotAuthorized branch. Authenticated users never see the page
                                // itself.
                                paperContent.AddContent(30, Body);
                            }));
                            containerContent.CloseComponent();

                            containerContent.CloseElement();
                        }));
                        notAuthorizedContent.CloseComponent();
                    }));

                    layoutContent.AddAttribute(31, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedContent =>
                    {
                        authorizedContent.OpenComponent<MudText>(32);
                        authorizedContent.AddComponentParameter(33, "Typo", Typo.body2);
                        authorizedContent.AddAttribute(34, "ChildContent", (RenderFragment)(textContent =>
                        {
                            // The English sentence is the resource key. If no translation exists,
                            // IStringLocalizer returns the key, so this text still appears.
                            textContent.AddContent(35, L["Welcome back! You are already logged in. Redirecting to the home page..."].Value);
                        }));
                        authorizedContent.CloseComponent();
                    }));

                    layoutContent.CloseComponent();
                }));
                providerContent.CloseComponent();
            }));
            // Each Open call must be matched by a Close in the same fragment, or the render tree
            // is malformed.
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // The component can render while this await is pending, so an authenticated user may
            // briefly see the notice from the Authorized branch before navigation happens.
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            var user = authState.User;

            // If the user is already authenticated, navigate away from the login page
            if (user.Identity?.IsAuthenticated == true)
            {
                // forceLoad false keeps navigation client-side without a full page reload. Because
                // replace is false, a history entry is added, and going back reloads this layout,
                // which redirects again.
                NavigationManager.NavigateTo("/", forceLoad: false, replace: false);
            }

            // The base call comes after the redirect decision, so it runs whether or not
            // navigation was started.
            await base.OnInitializedAsync();
        }
    }
}
