// Stand-in for the framework's validation results.
namespace Cyvovo.Core.Model
{
    public enum ValidationSeverity
    {
        None,
        Warning,
        Error
    }

    public class ValidationResult
    {
        public ValidationResult(ValidationSeverity severity, string text, string detailedText)
        {
            Severity = severity;
            m_Text = text;
            DetailedText = detailedText;
        }

        private readonly string m_Text;

        public ValidationSeverity Severity { get; }

        public string DetailedText { get; }

        public override string ToString()
        {
            return m_Text;
        }
    }
}
