/*
 * Renders a read-only row for a form: a label on the left and a value on the right, laid out in a
 * MudGrid whose two MudItems take 4 and 8 of the 12 grid columns at the xs breakpoint. The value
 * cell shows either a read-only checkbox or plain text, depending on the CheckBox parameter. The
 * render tree is built by hand through RenderTreeBuilder calls, not Razor markup.
 */
using System;
using AutoMapper;
using Telridor.VelteVio.Application;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.MediatorWrapper;
using Telridor.VelteVio.Server.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;

namespace Telridor.VelteVio.Server.UI.Components.Forms
{
    public class ReadOnlyFieldX6 : ComponentBase
    {
        /// <summary>
        /// Rendered as text inside the left-hand MudText.
        /// </summary>
        [Parameter] public string Label { get; set; }
        /// <summary>
        /// Typed as object so any value can be shown; in text mode it goes straight to AddContent,
        /// and in checkbox mode it goes through Convert.ToBoolean.
        /// </summary>
        [Parameter] public object Value { get; set; }
        [Parameter] public bool CheckBox { get; set; }

        [Inject] private DialogServiceHelper DialogServiceHelper { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IMapper Mapper { get; set; }
        [Inject] private IScopedMediator Mediator { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IValidationService Validator { get; set; }
        [Inject] private IAuthorizationService AuthService { get; set; }
        [Inject] private IConfiguration Config { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IApplicationSettings ApplicationSettings { get; set; }

        /// <summary>
        /// The sequence numbers 1 to 23 are fixed literals that Blazor's diffing uses to match
        /// frames between renders, so each must stay unique and stable. The two value branches
        /// therefore use separate numbers: 17 to 19 for the checkbox and 20 to 23 for the text.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(1);
            builder.AddComponentParameter(2, "Class", "ma-0 pa-0");
            builder.AddComponentParameter(3, "Spacing", 0);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(5);
                grid.AddComponentParameter(6, "xs", 4);
                grid.AddAttribute(7, "ChildContent", (RenderFragment)(labelItem =>
                {
                    labelItem.OpenComponent<MudText>(8);
                    labelItem.AddComponentParameter(9, "Typo", Typo.body2);
                    labelItem.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, Label)));
                    labelItem.CloseComponent();
                }));
                grid.CloseComponent();
                // Adds whitespace markup between the two grid items.
                grid.AddMarkupContent(12, "\n    ");
                grid.OpenComponent<MudItem>(13);
                grid.AddComponentParameter(14, "xs", 8);
                grid.AddComponentParameter(15, "Class", "d-flex flex-row gap-1");
                grid.AddAttribute(16, "ChildContent", (RenderFragment)(valueItem =>
                {
                    // Convert.ToBoolean maps null to false and any nonzero number to true. A
                    // string must read "True" or "False", in any case, or it throws
                    // FormatException. For example, 0 renders unchecked and "true" renders
                    // checked.
                    if (CheckBox)
                    {
                        valueItem.OpenComponent<MudCheckBox<bool>>(17);
                        valueItem.AddComponentParameter(18, "ReadOnly", true);
                        valueItem.AddComponentParameter(19, "Value", Convert.ToBoolean(Value));
                        valueItem.CloseComponent();
                        // Returning here emits only the checkbox, never both components.
                        return;
                    }
                    valueItem.OpenComponent<MudText>(20);
                    valueItem.AddComponentParameter(21, "Typo", Typo.body2);
                    // The raw Value is handed to AddContent without any formatting.
                    valueItem.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, Value)));
                    valueItem.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
