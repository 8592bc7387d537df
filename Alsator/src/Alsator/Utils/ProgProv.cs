using System.Text;

namespace Alsator.Utils
{
    /// <summary>
    /// Collects a progress report line by line.
    /// </summary>
    class ProgProv
    {
        StringBuilder text = new StringBuilder();

        public void AppendText(string line)
        {
            text.AppendLine(line);
        }

        public string Text { get { return text.ToString(); } }
    }
}
