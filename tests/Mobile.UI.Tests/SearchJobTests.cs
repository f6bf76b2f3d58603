using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// Search from the template list: part of a template's name, typed with the templates tab
    /// chosen, lists the template on the device, which starts a new form; that form, found and
    /// completed, shows as completed in the results.
    /// </summary>
    public class SearchJobTests : IDisposable
    {
        readonly AppDevice device = new();

        [Fact]
        public async Task TypingPartOfATemplateNameListsItAndItStartsAForm()
        {
            await device.StartAsync();
            await device.SignInAsync();
            await device.App.SendAsync("Page.navigate", new JsonObject { ["url"] = await device.App.EvaluateAsync("location.origin") + "/templates" });
            await device.WaitForAsync("!!document.querySelector('.button-wrapper button')", "the template list's search button");
            await device.App.ClickAsync(".button-wrapper button");
            await device.WaitForAsync("location.pathname === '/search'", "the search page");

            // The tab is chosen once the page answers (the button turns filled), then the name typed.
            await device.WaitForAsync("(b => { if (!b.className.includes('filled')) b.click(); return b.className.includes('filled'); })(document.querySelectorAll('.toggle-wrapper button')[1])", "the templates tab");
            await device.App.EvaluateAsync("document.querySelector('.search-wrapper input').focus()");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = "inspect" });
            await device.WaitForAsync("document.querySelector('.template-item')?.innerText.trim() === 'Site inspection'", "the template among the results");

            await device.App.ClickAsync(".template-item");
            await device.WaitForAsync("location.pathname.startsWith('/formeditor/') && document.querySelectorAll('.page input').length > 0", "the new form", 60);

            // The form (Inspector typed), found by "site" among the forms, completed: Back (Escape), its row reads Completed.
            await device.App.ClickAsync(".page input");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = "Ada" });
            await device.App.EvaluateAsync("document.activeElement.blur()");
            await device.BackAsync();
            await device.WaitForAsync("(b => { if (!b.className.includes('filled')) b.click(); return b.className.includes('filled'); })(document.querySelectorAll('.toggle-wrapper button')[0])", "the forms tab");
            await device.App.EvaluateAsync("document.querySelector('.search-wrapper input').focus(); document.activeElement.select()");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = "site" });
            await device.WaitForAsync("document.querySelector('.form-item .status')?.textContent.startsWith('Draft')", "the form among the results");
            await device.App.ClickAsync(".form-item");
            await device.WaitForAsync("([...document.querySelectorAll('.right button')].find(b => b.textContent === 'Complete')?.click(), [...document.querySelectorAll('.right button')].some(b => b.textContent === 'Reopen'))", "the form completed", 60);
            await device.BackAsync();
            await device.WaitForAsync("document.querySelector('.form-item .status')?.textContent.startsWith('Completed')", "the form's row completed");
        }

        public void Dispose() => device.Dispose();
    }
}
