/*
 * Category stored as an integer: None 0, Status 1, Error 2.
 */
namespace Vellalor.SecureCitationExport.Data.Database
{
    public enum StatusCategory
    {
        None = 0,
        Status,
        Error
    }
}
