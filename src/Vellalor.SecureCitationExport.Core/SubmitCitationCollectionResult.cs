/*
 * Gathers the outcome of submitting a set of citations into two lists: citations that succeeded,
 * and validation error results for those that failed.
 */
using Vellalor.SecureCitationExport.Data;
using Vellalor.SecureCitationExport.Data.Database.SceCustomer;
using System.Collections.Generic;

namespace Vellalor.SecureCitationExport.Core;

public class SubmitCitationCollectionResult
{
    private readonly IList<Citation> _successfulCitations = [];
    private readonly IList<CitationValidationErrorResult> _failedCitationsWithErrors = [];

    /// <summary>
    /// Returns the stored list itself, so callers can add to or remove from it directly as well as
    /// through AddSuccess.
    /// </summary>
    public IList<Citation> SuccessfulCitations => _successfulCitations;
    public IList<CitationValidationErrorResult> FailedCitationsWithErrors => _failedCitationsWithErrors;

    public void AddSuccess(Citation citation) => _successfulCitations.Add(citation);
    public void AddFailed(CitationValidationErrorResult citationValidationErrorResult) => _failedCitationsWithErrors.Add(citationValidationErrorResult);
}
