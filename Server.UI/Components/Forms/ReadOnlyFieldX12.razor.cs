/*
 * Renders a read-only label and value pair as one grid row, building its markup in code rather
 * than Razor. A MudGrid with no margin, padding or spacing holds two items: the label as body2
 * text, then the value. When CheckBox is set, the value goes into a read-only MudCheckBox;
 * otherwise it is written as body2 text.
 */
using System;
using AutoMapper;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.MediatorWrapper;
using Telridor.VelteVio.Server.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;

namespace Telridor.VelteVio.Server.UI.Components.Forms;
public class ReadOnlyFieldX12 : ComponentBase
{
    [Parameter] public string Label { get; set; }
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

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Class", "ma-0 pa-0");
        builder.AddComponentParameter(2, "Spacing", 0);
        // The cast turns the BuildRow method group into a RenderFragment, which the grid invokes
        // when it renders its children.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildRow);
        builder.CloseComponent();
    }

    private void BuildRow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        // Together with the 10 on the value item, this fills the grid's 12 columns, so the label
        // and value share one line from the smallest breakpoint up.
        builder.AddComponentParameter(1, "xs", 2);
        builder.AddComponentParameter(2, "ChildContent", Text(Label));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(3);
        builder.AddComponentParameter(4, "xs", 10);
        builder.AddComponentParameter(5, "Class", "d-flex flex-row gap-1");
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildValue);
        builder.CloseComponent();
    }

    private void BuildValue(RenderTreeBuilder builder)
    {
        if (CheckBox)
        {
            builder.OpenComponent<MudCheckBox<bool>>(0);
            builder.AddComponentParameter(1, "ReadOnly", true);
            // Convert.ToBoolean gives false for a null Value and true for a non-zero number,
            // parses "True" or "False" strings, and throws while rendering for any other string.
            builder.AddComponentParameter(2, "Value", Convert.ToBoolean(Value));
            builder.CloseComponent();
            return;
        }

        // Invoking the fragment with the current builder writes the MudText directly here instead
        // of nesting it as another fragment.
        Text(Value)(builder);
    }

    /// <summary>
    /// The lambda captures content, and AddContent writes its ToString text, so a null value
    /// renders as empty text.
    /// </summary>
    private static RenderFragment Text(object content) => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body2);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(inner => inner.AddContent(0, content)));
        builder.CloseComponent();
    };
}
