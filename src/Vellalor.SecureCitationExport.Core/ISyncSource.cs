using Vellalor.SecureCitationExport.Data;
using Vellalor.SecureCitationExport.Data.Database.SceCustomer;
using Vellalor.SecureCitationExport.Data.Xml;


namespace Vellalor.SecureCitationExport.Core
{
    /// <summary>
    /// Defines the interface for a Sync Source that will be used to fetch citations from external systems
    /// </summary>
    public interface ISyncSource
    {
        /// <summary>
        /// Proper Name of the Sync Source
        /// </summary>
        string SourceName { get; }
        /// <summary>
        /// Configured Sync Settings 
        /// </summary>
        ISyncSourceSettings SyncSettings { get; }
        /// <summary>
        /// Requests all citations from the sync source that are not already in the database and processes them into a data structure 
        /// for export through a sync partner
        /// </summary>
        /// <param name="citationsToExclude">Because of the way that SCE stores citation w/o the document that created it, it is not possible to look up document numbers to
        /// determine if a citation is already in the database.  This parameter allows the caller to pass in a list of citations that should be excluded from the fetch operation.</param>
        /// <returns></returns>
        Task<SceMetadataCitationCollection> GetCitations(IList<Citation> citationsToExclude);
        /// <summary>
        /// Syncs the external citation values with internal citation values
        /// </summary>
        /// <param name="sceCitations"></param>
        /// <returns></returns>
        Task<IList<Citation>> SyncCitations(IList<Citation> sceCitations);
        /// <summary>
        /// Updates the citations that cannot be submitted.
        /// </summary>
        /// <param name="citationValidationErrorResults"></param>
        /// <returns></returns>
        Task<IList<Citation>> HandleUnSubmittableCitations(IList<CitationValidationErrorResult> citationValidationErrorResults);
    }
}
