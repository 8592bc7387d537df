/*
 * Windows Forms tests of the licensor wizard. ShowMain builds and shows a FormMain with its static
 * help paths pointed at the help folder of the test output, and Part finds a named control at any
 * depth of a page. The tests walk the pages with Next and Back, close the wizard, and load a
 * missing help file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Alsator.Utils;
using CyclologLicensor;
using Xunit;

namespace Security.Tests
{
    public class WizardTests
    {
        static FormMain ShowMain()
        {
            FormMain main = new FormMain();
            // the test host is not the licensor's executable, so its help folder is elsewhere
            string helpDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help");
            // Set before Show because each page reads its help file in its Load handler, which
            // runs when the page is first shown.
            FormMain.FileWelcomeText = Path.Combine(helpDir, "Welcome.rtf");
            FormMain.FileEnterTicketText = Path.Combine(helpDir, "EnterTicket.rtf");
            FormMain.FileChooseLicensesText = Path.Combine(helpDir, "ChooseLicenses.rtf");
            FormMain.FileActivatingText = Path.Combine(helpDir, "Activating.rtf");
            main.Show();
            Application.DoEvents();
            return main;
        }

        static Control Part(Form page, string name)
        {
            // Searching all children reaches textHelp inside pnlMain; a name with no match makes
            // the index throw.
            return page.Controls.Find(name, true)[0];
        }

        [Fact]
        public void WizardStartsOnWelcomeAndWalksItsPages()
        {
            FormMain main = ShowMain();
            FormTemplate[] pages = { FormMain.Welcome, FormMain.EnterTicket, FormMain.ChooseLicenses, FormMain.Activating };
            string[] titles = { "Welcome", "Enter Ticket", "Choose Licenses", "Activating" };

            Assert.True(FormMain.Welcome.Visible);
            Assert.Contains("Welcome", Part(FormMain.Welcome, "textHelp").Text);
            Assert.False(Part(FormMain.Welcome, "btnBack").Enabled);

            // Starting at 1, each pass clicks Next on the previous page and checks that this page
            // hid and that the next page shows its own help title.
            for (int i = 1; i < pages.Length; i++)
            {
                ((Button)Part(pages[i - 1], "btnNext")).PerformClick();
                Assert.False(pages[i - 1].Visible);
                Assert.True(pages[i].Visible);
                Assert.Contains(titles[i], Part(pages[i], "textHelp").Text);
            }
            // The Activating page disables its Next button, so the last page cannot move on.
            Assert.False(Part(FormMain.Activating, "btnNext").Enabled);

            ((Button)Part(FormMain.Activating, "btnBack")).PerformClick();
            Assert.True(FormMain.ChooseLicenses.Visible);
            Assert.False(FormMain.Activating.Visible);
            main.Close();
        }

        [Fact]
        public void CloseEndsTheWizardAndTerminatesTheAppSystem()
        {
            FormMain main = ShowMain();
            Assert.True(AppSystem.IsInit());

            ((Button)Part(FormMain.Welcome, "btnClose")).PerformClick();

            // Close on the first page ends the whole wizard, and with it the AppSystem that
            // showing FormMain had initialised.
            Assert.False(main.Visible);
            Assert.False(AppSystem.IsInit());
        }

        [Fact]
        public void MissingHelpFileShowsNotFoundSentence()
        {
            RichTextBox textHelp = new RichTextBox();

            new FormMain().loadHelpFile(textHelp, "/no/help/Welcome.rtf");

            Assert.Equal("The help file was not found.", textHelp.Text);
        }
    }
}
