// Stand-in for the Blazicons packages (not served by any registry here): the Blazicon component
// and the three icons the pages use. The icon art is a blank placeholder.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazicons;

public sealed class SvgIcon(string content, string viewBox = "0 0 24 24")
{
    public string Content { get; } = content;
    public string ViewBox { get; } = viewBox;
}

public static class BootstrapIcon
{
    public static SvgIcon Whatsapp { get; } = new("", "0 0 16 16");
    public static SvgIcon Telegram { get; } = new("", "0 0 16 16");
}

public static class MdiIcon
{
    public static SvgIcon Email { get; } = new("");
}

/// <summary>
/// Renders the icon as an inline svg carrying the attributes given to the component.
/// </summary>
public class Blazicon : ComponentBase
{
    [Parameter] public SvgIcon Svg { get; set; } = default!;

    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddAttribute(2, "viewBox", Svg.ViewBox);
        builder.AddAttribute(3, "fill", "currentColor");
        builder.AddMultipleAttributes(4, Attributes);
        builder.AddMarkupContent(5, Svg.Content);
        builder.CloseElement();
    }
}
