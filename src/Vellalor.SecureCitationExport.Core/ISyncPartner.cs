/*
 * Declares a sync partner that receives citations. It can submit a metadata citation collection or
 * sync existing citations. Both methods report the requests and responses they produce through
 * insert delegates that the caller supplies.
 */
using Vellalor.SecureCitationExport.Data.Database.SceCustomer;
using Vellalor.SecureCitationExport.Data.Xml;


namespace Vellalor.SecureCitationExport.Core
{
    public interface ISyncPartner
    {
        string PartnerName { get; }
        /// <summary>
        /// Configured ActiveSyncPartner SyncSettings
        /// </summary>
        ISyncPartnerSettings SyncSettings { get; }

        /// <summary>
        /// The caller supplies the lookup, which takes two nullable ints and returns a nullable
        /// string, along with the delegates that receive request and response lists.
        /// </summary>
        Task<SubmitCitationCollectionResult> SubmitCitationCollection(
            SceMetadataCitationCollection sceMetadataCitationCollection, 
            Func<int?, int?, string?> lookupRemoteCitationId, 
            Action<List<SceRequest>> insertRequestDelegate,
            Action<List<SceResponse>> insertResponseDelegate);
        Task<IList<Citation>> SyncCitations(
            IList<Citation> citations,
            Action<List<SceRequest>> insertRequestDelegate,
            Action<List<SceResponse>> insertResponseDelegate);
    }
}
