/*
 * Turns an install section's FeatureScore entry into a normalized hexadecimal string and its
 * integer value, and gives int.MaxValue when the score is absent or blank.
 */
namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    using System.Globalization;

    /// <summary>   Represents a specific install section.</summary>
    /// <see cref="InfLoader.InstallSections"/>
    public sealed class InstallSection
    {
        internal InstallSection(GenericSection genericSection)
        {
            var featureScore = genericSection["FeatureScore"];
            if (!string.IsNullOrWhiteSpace(featureScore))
            {
                // A one-character score gets a leading zero, so "5" becomes "05". The prefix
                // checks run only for longer values.
                if (featureScore.Length == 1)
                {
                    featureScore = "0" + featureScore;
                }
                else if (featureScore.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
                {
                    featureScore = featureScore.Substring(2);
                }
                else if (featureScore.StartsWith("x", System.StringComparison.OrdinalIgnoreCase))
                {
                    featureScore = featureScore.Substring(1);
                }
            }

            FeatureScore = featureScore;
            // Parsed as bare hex, so "0xFF" has already been trimmed to "FF" and yields 255. A
            // null or blank score yields int.MaxValue.
            FeatureScoreNumericValue = string.IsNullOrWhiteSpace(FeatureScore) ? int.MaxValue : int.Parse(FeatureScore, NumberStyles.HexNumber);
        }

        public string FeatureScore { get; private set; }

        public int FeatureScoreNumericValue { get; private set; }
    }
}
