/*
 * Carries the criteria for choosing conversion files: either single source and destination formats
 * with versions, or lists of source and destination standards, plus a rule category. Each
 * constructor fills only its own subset of properties and leaves the rest null, so a consumer has
 * to check which properties are set. Every property is read-only after construction.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Core.Model;
using Cyvovo.Core;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// Selection filter for conversion files in a folder.
    /// </summary>
    public class ConversionFileFilter
    {
        /// <summary>
        /// All is the first member, so it is also the enum's zero and default value.
        /// </summary>
        public enum ConversionRuleCategoryEnum
        {
            All,
            Default,
            CurrentConfig,
            User,
            ProjectRule,
            Unknown
        }

        public string SourceFormat { get; }
        public string DestinationFormat { get; }
        public string SourceVersion { get; }
        public string DestinationVersion{ get; }
        public IList<ModelInfo> AllSourceStandards { get; }
        public IList<ModelInfo> AllDestinationStandards { get; }
        public ConversionRuleCategoryEnum ConversionRuleCategory { get; }

        /// <summary>
        /// Leaves every property null and ConversionRuleCategory at All, its zero value.
        /// </summary>
        public ConversionFileFilter() { }

        public ConversionFileFilter(string sourceFormat, string destinationFormat, string sourceVersion, string destinationVersion, ConversionRuleCategoryEnum conversionRuleCategory)
        {
            SourceFormat = sourceFormat;
            DestinationFormat = destinationFormat;
            SourceVersion = sourceVersion;
            DestinationVersion = destinationVersion;
            ConversionRuleCategory = conversionRuleCategory;
        }

        /// <summary>
        /// Same as the five-argument form, with the category fixed to All.
        /// </summary>
        public ConversionFileFilter(string sourceFormat, string destinationFormat, string sourceVersion, string destinationVersion)
           : this(sourceFormat, destinationFormat, sourceVersion, destinationVersion, ConversionRuleCategoryEnum.All)
        {}

        /// <summary>
        /// Both lists are required and a null list throws, while the four format and version
        /// strings stay null.
        /// </summary>
        public ConversionFileFilter(IList<ModelInfo> allSourceStandards, IList<ModelInfo> allDestinationStandards, ConversionRuleCategoryEnum conversionRuleCategory = ConversionRuleCategoryEnum.All)
        {
            if (allSourceStandards == null) throw new ArgumentNullException("allSourceStandards");
            if (allDestinationStandards == null) throw new ArgumentNullException("allDestinationStandards");

            AllSourceStandards = allSourceStandards;
            AllDestinationStandards = allDestinationStandards;
            ConversionRuleCategory = conversionRuleCategory;
        }

        /// <summary>
        /// Mixed form: a single source format and version against a list of destination standards.
        /// Only the list is checked for null, and the destination strings stay null.
        /// </summary>
        public ConversionFileFilter(string sourceFormat, string sourceVersion, IList<ModelInfo> allDestinationStandards, ConversionRuleCategoryEnum conversionRuleCategory = ConversionRuleCategoryEnum.All)
        {
            if (allDestinationStandards == null) throw new ArgumentNullException("allDestinationStandards");

            SourceFormat = sourceFormat;
            SourceVersion = sourceVersion;
            AllDestinationStandards = allDestinationStandards;
            ConversionRuleCategory = conversionRuleCategory;
        }

        /// <summary>
        /// Mirror of the mixed form above, with a source list and a single destination format and
        /// version. The source strings stay null.
        /// </summary>
        public ConversionFileFilter(IList<ModelInfo> allSourceStandards, string destinationFormat, string destinationVersion, ConversionRuleCategoryEnum conversionRuleCategory = ConversionRuleCategoryEnum.All)
        {
            if (allSourceStandards == null) throw new ArgumentNullException("allSourceStandards");

            AllSourceStandards = allSourceStandards;
            DestinationFormat = destinationFormat;
            DestinationVersion = destinationVersion;
            ConversionRuleCategory = conversionRuleCategory;
        }
    }
}
