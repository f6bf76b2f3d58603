/*
 * Drives the app through form details end to end and checks that the rename and the tags are kept.
 * The test signs in and starts a form, ticks a field and adds a typed e-signature, then opens
 * Details and history from the editor's action sheet. There it adds a tag from the account's list
 * and a typed new tag, and renames the form. Back returns to the editor under the new name, and a
 * copy made from the form list keeps the tick but not the signature. Each step waits on a DOM
 * condition before the next, because the app renders asynchronously.
 */
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Mobile.UI.Tests
{
    /// <summary>
    /// Form details, opened from the form editor's actions: the history, a new name and a tag
    /// kept with the form, and the back key (Escape, through MainActivity) back to the editor.
    /// </summary>
    public class FormDetailsJobTests : IDisposable
    {
        /// <summary>
        /// Position of the e-signature field, used both to sign it here and to check later that the
        /// copy carries no signature image.
        /// </summary>
        const string ESig = "svg[x=\"72\"][y=\"600\"]";
        /// <summary>
        /// xUnit creates one class instance per test, so each run gets a fresh device that Dispose
        /// tears down.
        /// </summary>
        readonly AppDevice device = new();

        [Fact]
        public async Task DetailsShowHistoryRenameAndTagTheFormAndBackReturnsToTheEditor()
        {
            await device.StartAsync();
            await device.SignInAsync();
            await device.OpenNewFormAsync();
            // Ticking the "Checked" field saves the new form.
            await device.WaitForAsync("!!document.querySelector('svg[x=\"72\"][y=\"336\"]')", "the new form");
            await device.App.ClickAsync("svg[x=\"72\"][y=\"336\"]");
            await device.WaitForAsync("!!document.querySelector('svg[x=\"72\"][y=\"336\"] line')", "the ticked field");
            // An e-signature, typed.
            await device.App.ClickAsync(ESig);
            // The click is repeated on every poll until the Type tab's text box appears, so a tap
            // made before the dialog is ready is simply retried.
            await device.WaitForAsync("(t => { if (!document.querySelector('.signature-text')) t.click(); return !!document.querySelector('.signature-text'); })(document.querySelector('.tab-wrapper .tab'))", "the Type tab");
            await device.App.EvaluateAsync("document.querySelector('.signature-text').focus()");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = "Alice" });
            await device.App.ClickAsync(".modal .footer button:last-child");
            await device.WaitForAsync($"!document.querySelector('.modal') && !!document.querySelector('{ESig} img')", "the e-signature");

            await device.App.ClickAsync(".actions-button");
            await device.WaitForAsync("!!document.querySelector('.host-action-sheet')", "the form's actions");
            // The action is found by its text, not its position, so a reordered action sheet still
            // finds it.
            await device.App.EvaluateAsync("[...document.querySelectorAll('.host-action-sheet button')].find(b => b.textContent === 'Details and history').click()");
            await device.WaitForAsync("location.pathname === '/formdetails' && document.querySelectorAll('.history-item').length > 0", "the details with the form's history");

            await device.App.ClickAsync(".add-tag input");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = "Urg" });
            // "Urg" is part of the account's existing tag Urgent, which the open popover lists as
            // a suggestion.
            await device.WaitForAsync("!!document.querySelector('.mud-popover-open .mud-list-item')", "the account's tag offered");
            await device.App.ClickAsync(".mud-popover-open .mud-list-item");
            // Waiting for the popover to close ensures the choice has reached the input before ADD
            // is pressed.
            await device.WaitForAsync("!document.querySelector('.mud-popover-open .mud-list-item')", "the tag chosen");
            await device.App.ClickAsync(".add-tag > .mud-button-root");
            await device.WaitForAsync("document.querySelector('.tag-chips')?.innerText.includes('Urgent')", "the form's tag");
            // A new tag, typed, is added with one ADD.
            await device.App.ClickAsync(".add-tag input");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = "Pump room" });
            // An open overlay with no list items means the typed text matches no existing tag, so
            // ADD must take the text as a new tag.
            await device.WaitForAsync("!!document.querySelector('.mud-overlay') && !document.querySelector('.mud-popover-open .mud-list-item')", "the list of tags, open with none");
            await device.App.ClickAsync(".add-tag > .mud-button-root");
            await device.WaitForAsync("document.querySelector('.tag-chips')?.innerText.includes('Pump room')", "the typed tag");

            // A new name, typed under the tag list's overlay, is kept by the back key pressed straight after.
            await device.App.EvaluateAsync("document.querySelector('.details-wrapper input').focus(); document.activeElement.select()");
            await device.App.SendAsync("Input.insertText", new JsonObject { ["text"] = "Renamed inspection" });

            await device.BackAsync();
            // The editor's title is checked, not just the path, to prove the rename made without a
            // blur was saved.
            await device.WaitForAsync("location.pathname.startsWith('/formeditor/') && document.querySelector('.mud-appbar .title')?.innerText === 'Renamed inspection'", "the editor of the renamed form");

            // A copy, made from the form list, is never signed.
            await device.App.SendAsync("Page.navigate", new JsonObject { ["url"] = await device.App.EvaluateAsync("location.origin") + "/forms" });
            await device.App.ClickAsync(".item .action button");
            await device.WaitForAsync("!!document.querySelector('.host-action-sheet')", "the form's actions in the list");
            await device.App.EvaluateAsync("[...document.querySelectorAll('.host-action-sheet button')].find(b => b.textContent === 'Copy').click()");
            // A copy takes the original's name with " COPY" appended.
            await device.WaitForAsync("[...document.querySelectorAll('.item .name')].some(x => x.innerText === 'Renamed inspection COPY')", "the copy in the form list");
            await device.App.EvaluateAsync("[...document.querySelectorAll('.item')].find(x => x.querySelector('.name').innerText === 'Renamed inspection COPY').click()");
            // The ticked field's line must appear in the copy, while the next assertion requires
            // the signature image to be absent.
            await device.WaitForAsync("document.querySelector('.mud-appbar .title')?.innerText === 'Renamed inspection COPY' && !!document.querySelector('svg[x=\"72\"][y=\"336\"] line')", "the copy with its ticked field");
            Assert.Equal("false", await device.App.EvaluateAsync($"!!document.querySelector('{ESig} img')"));
        }

        public void Dispose() => device.Dispose();
    }
}
