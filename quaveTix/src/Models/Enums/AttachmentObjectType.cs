namespace quaveTix.Models.Enums
{
    /// <summary>
    /// The kind of object attachments belong to, as the repository-based piece
    /// RiskAssessmentPage.NodeSelection counts them.
    /// </summary>
    public enum AttachmentObjectType
    {
        RiskAssessment
    }
}
