/*
 * Landing page showing the logo, a four-slide carousel of pre-signup steps, and two buttons. The
 * buttons differ only in the flag they pass to LoginManager.LoginFromButton: true for creating an
 * account, false for logging in. All layout comes from BuildRenderTree, and AddSlide emits each
 * carousel item.
 */
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Components.Carousel;
using MudBlazor;

namespace Mobile.UI.Pages.Login;

[Route("/login")]
public class Login : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute on elements and raw markup so that the page's isolated CSS applies
    /// to them.
    /// </summary>
    private const string CssScope = "b-41q012vi84";

    [Inject] LoginManager loginManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "login-page");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "top-area");
        builder.AddAttribute(5, CssScope);
        // The scope is interpolated into raw markup because AddMarkupContent gets no attributes
        // from the builder.
        builder.AddMarkupContent(6, $"<img src=\"images/logo.svg\" class=\"logo\" {CssScope}>");
        builder.OpenComponent<Carousel>(7);
        // Must match the number of AddSlide calls below, which is four.
        builder.AddComponentParameter(8, "ItemCount", 4);
        builder.AddComponentParameter(9, "AutoPlay", (int?)5000);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(carouselBuilder =>
        {
            AddSlide(carouselBuilder, 1, JargonManager.PRESIGNUP_STEP1_TITLE, JargonManager.PRESIGNUP_STEP1_BODY);
            AddSlide(carouselBuilder, 2, JargonManager.PRESIGNUP_STEP2_TITLE, JargonManager.PRESIGNUP_STEP2_BODY);
            AddSlide(carouselBuilder, 3, JargonManager.PRESIGNUP_STEP3_TITLE, JargonManager.PRESIGNUP_STEP3_BODY);
            AddSlide(carouselBuilder, 4, JargonManager.PRESIGNUP_STEP4_TITLE, JargonManager.PRESIGNUP_STEP4_BODY);
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "bottom-area");
        builder.AddAttribute(13, CssScope);
        builder.OpenComponent<MudButton>(14);
        builder.AddComponentParameter(15, "Class", "create-account-button");
        builder.AddComponentParameter(16, "Variant", Variant.Filled);
        builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateAccountClick));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.AddContent(19, JargonManager.LOGIN_STARTYOURFREEACCOUNT);
        }));
        builder.CloseComponent();
        // Plain HTML button, so it carries the scope attribute itself, unlike the MudButton above.
        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "class", "login-button");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoginClick));
        builder.AddAttribute(23, CssScope);
        builder.AddContent(24, JargonManager.BUTTON_LOGIN);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Appends one CarouselItem. It is called repeatedly with the same sequence numbers, like a
    /// loop body. The number picks the image: for example, 3 gives images/presignup_slide3.svg.
    /// </summary>
    private static void AddSlide(RenderTreeBuilder builder, int number, string title, string body)
    {
        builder.OpenComponent<CarouselItem>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(slideBuilder =>
        {
            slideBuilder.AddMarkupContent(2, $"<div class=\"image-wrapper\" {CssScope}><img src=\"images/presignup_slide{number}.svg\" {CssScope}></div>");
            slideBuilder.OpenElement(3, "div");
            slideBuilder.AddAttribute(4, "class", "title");
            slideBuilder.AddAttribute(5, CssScope);
            slideBuilder.AddContent(6, title);
            slideBuilder.CloseElement();
            slideBuilder.OpenElement(7, "div");
            slideBuilder.AddAttribute(8, "class", "body");
            slideBuilder.AddAttribute(9, CssScope);
            slideBuilder.AddContent(10, body);
            slideBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Passes true to mark the account-creation path.
    /// </summary>
    private void CreateAccountClick()
    {
        loginManager.LoginFromButton(true);
    }

    /// <summary>
    /// Passes false to mark the existing-login path.
    /// </summary>
    private void LoginClick()
    {
        loginManager.LoginFromButton(false);
    }
}
