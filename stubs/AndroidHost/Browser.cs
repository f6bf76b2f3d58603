// Stand-in for the device's web browser: it shows the pages that the app opens with a VIEW intent
// (or a Custom Tab), and fills in and sends a sign-in page's form for the user. A redirect to a
// link in another scheme (the app's formsapp://idp?code=… answer) goes to Android, which gives it
// to the app that takes it.
using System.Net;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;

namespace AndroidHost;

public sealed class Browser
{
    readonly HttpClient http = new(new HttpClientHandler { AllowAutoRedirect = false });

    /// <summary>The address shown, and the page's text once loaded.</summary>
    public string Address { get; private set; }

    public string PageText { get; private set; }

    string page;

    public void Open(Intent intent)
    {
        if (intent.Action == Intent.ActionView && intent.Data?.Scheme is "http" or "https")
        {
            Address = intent.Data.ToString();
            page = PageText = null;
        }
    }

    /// <summary>Loads the page shown, fills its user-name and password fields and sends its form, following redirects.</summary>
    public async Task SignInAsync(string user, string password)
    {
        if (Address == null)
        {
            throw new InvalidOperationException("the browser shows no page");
        }
        page ??= await http.GetStringAsync(Address);
        var form = Regex.Match(page, "<form[^>]*action=\"([^\"]*)\"[^>]*>(.*?)</form>", RegexOptions.Singleline);
        if (!form.Success)
        {
            throw new InvalidOperationException("the page has no form");
        }
        var fields = Regex.Matches(form.Groups[2].Value, "<input([^>]*)/?>")
            .Select(m => (Name: Attribute(m.Groups[1].Value, "name"), Value: Attribute(m.Groups[1].Value, "value") ?? ""))
            .Where(f => f.Name != null)
            .ToDictionary(f => f.Name, f => f.Name == "username" ? user : f.Name == "password" ? password : f.Value);
        var response = await http.PostAsync(new Uri(new Uri(Address), WebUtility.HtmlDecode(form.Groups[1].Value)), new FormUrlEncodedContent(fields));
        await ShowAsync(response);
    }

    async Task ShowAsync(HttpResponseMessage response)
    {
        while (response.Headers.Location is Uri location)
        {
            var next = location.IsAbsoluteUri ? location : new Uri(new Uri(Address), location);
            if (next.Scheme is not ("http" or "https"))
            {
                // Not a web page: Android gives the link to the app whose filter takes it.
                HostRuntime.OpenLink(next.OriginalString);
                Address = page = PageText = null;
                return;
            }
            Address = next.ToString();
            response = await http.GetAsync(next);
        }
        page = await response.Content.ReadAsStringAsync();
        PageText = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(page, "<title>.*?</title>", ""), "<[^>]+>", " ")).Trim();
        PageText = Regex.Replace(PageText, @"\s+", " ");
    }

    static string Attribute(string tag, string name) =>
        Regex.Match(tag, name + "=\"([^\"]*)\"") is { Success: true } m ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
}
