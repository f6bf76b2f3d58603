using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// Sharing a filled form as PDF from its actions: the share page makes the PDF of the typed page
    /// range, then of the template's print configuration, and Android's chooser (the host) gives it
    /// to the browser; a range the form has no page of shows the app's error; download opens the PDF.
    /// Back on the form, its transfer to Bob shows the app's toast, its title in bold.
    /// </summary>
    public class ShareJobTests : IDisposable
    {
        readonly AppDevice device = new();

        [Fact]
        public async Task ShareGivesThePdfOfTheFilledFormByRangeAndByPrintConfiguration()
        {
            await device.StartAsync();
            await device.SignInAsync();
            await device.OpenNewFormAsync();
            // Inspector and Notes in the seed's template.
            await device.WaitForAsync("!!document.querySelector('.page textarea')", "the form view", 60);
            await TypeAsync(".page input[style*=\"top:120px\"]", "Alice Example");
            await TypeAsync(".page textarea", "Fence repaired");

            await device.App.ClickAsync(".actions-button");
            await device.WaitForAsync("!!document.querySelector('.host-action-sheet')", "the form's actions");
            await device.App.EvaluateAsync("[...document.querySelectorAll('.host-action-sheet button')].find(b => /share/i.test(b.textContent)).click()");
            await device.WaitForAsync("location.pathname === '/formshare' && document.querySelector('.share-heading')?.innerText === 'Site inspection' && !!document.querySelector('.print-config')", "the share page with the print configuration");

            await TypeAsync(".share-pages input", "1");
            await device.App.ClickAsync(".share-button");
            await AssertPdfHoldsValuesAsync(await device.WaitForTabAsync("/shared/1/"));

            await device.App.ClickAsync(".print-config");
            await device.WaitForAsync("!!document.querySelector('.print-config.selected') && document.querySelector('.share-pages input').value === ''", "the print configuration chosen");
            await device.App.ClickAsync(".share-button");
            await AssertPdfHoldsValuesAsync(await device.WaitForTabAsync("/shared/2/"));

            await TypeAsync(".share-pages input", "9");
            await device.App.ClickAsync(".share-button");
            await device.WaitForAsync("!!document.querySelector('.host-dialog') && location.pathname === '/formshare'", "the app's error for a page the form has not");

            // Download opens the PDF: the chooser gives it to the browser too.
            await device.App.ClickAsync(".host-dialog button");
            await device.App.ClickAsync(".print-config");
            await device.App.ClickAsync(".download-button");
            await AssertPdfHoldsValuesAsync(await device.WaitForTabAsync("/shared/3/"));

            // Back (Escape) to the form, and its transfer to Bob from its actions.
            await device.BackAsync();
            await device.WaitForAsync("location.pathname.startsWith('/formeditor/')", "the form again");
            await device.App.ClickAsync(".actions-button");
            await device.WaitForAsync("!!document.querySelector('.host-action-sheet')", "the form's actions");
            await device.App.EvaluateAsync("[...document.querySelectorAll('.host-action-sheet button')].find(b => b.textContent === 'Transfer').click()");
            await device.WaitForAsync("[...document.querySelectorAll('.item')].some(x => x.innerText.includes('Bob Baker'))", "Bob among the transfer targets");
            await device.App.EvaluateAsync("[...document.querySelectorAll('.item')].find(x => x.innerText.includes('Bob Baker')).click()");
            await device.WaitForAsync("!!document.querySelector('.host-dialog')", "the transfer's confirmation");
            await device.App.EvaluateAsync("[...document.querySelectorAll('.host-dialog button')].find(b => /yes/i.test(b.textContent)).click()");
            await device.WaitForAsync("document.querySelector('.mud-snackbar div[style*=\"font-weight\"]')?.innerText === 'Form transferred'", "the toast's bold title");
            var toast = await device.App.EvaluateAsync("document.querySelector('.mud-snackbar').innerText");
            Assert.Contains("was transferred to Bob Baker", toast);
            Assert.DoesNotContain("<", toast);
        }

        async Task TypeAsync(string selector, string text)
        {
            await device.App.EvaluateAsync($"document.querySelector('{selector}').focus()");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = text });
            await device.App.EvaluateAsync("document.activeElement.blur()");
        }

        static async Task AssertPdfHoldsValuesAsync(string url)
        {
            var pdf = Path.GetTempFileName();
            using (var http = new HttpClient())
            {
                await File.WriteAllBytesAsync(pdf, await http.GetByteArrayAsync(url));
            }
            var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", [pdf, "-"]) { RedirectStandardOutput = true });
            var text = await pdftotext.StandardOutput.ReadToEndAsync();
            await pdftotext.WaitForExitAsync();
            File.Delete(pdf);
            // The template's page (its heading) with the typed values.
            Assert.Contains("Site inspection", text);
            Assert.Contains("Alice Example", text);
            Assert.Contains("Fence repaired", text);
        }

        public void Dispose() => device.Dispose();
    }
}
