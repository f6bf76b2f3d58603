/*
 * Plain parameter objects stored by the navigation manager for one target page each and read back
 * with GetPageParameters. They carry identifiers, view models or flags the destination page needs.
 */
using System.Collections.Generic;
using Client.Core.ViewModels;

namespace Client.Core.BusinessLayer;

public class FormAttachmentsParams
{
    public string FormId { get; set; }
}

/// <summary>
/// Serves both cases: an existing form is given by FormId, Title and IsShared, and a new one by
/// IsNewForm and TemplateId. A non-empty TemplateId is what UpdateNavigationToExistingForm checks
/// to detect a new form.
/// </summary>
public class FormEditorParams
{
    public bool IsNewForm { get; set; }
    public string FormId { get; set; }
    public string TemplateId { get; set; }
    public string Title { get; set; }
    public bool IsShared { get; set; }
    public Dictionary<string, string> InitialValues { get; set; }
    public bool IsTour { get; set; }
}

public class FormAttachmentInfoParams
{
    public string FormId { get; set; }
    public string AttachmentId { get; set; }
    public bool IsNew { get; set; }
}

public class FormTransferParams
{
    public FormViewModel Form { get; set; }
}

public class FileAttachmentsParams
{
    public FieldValueViewModel FieldValue { get; set; }
}

public class FormDetailParams
{
    public FormViewModel Form { get; set; }
}

public class FormTagsParams
{
    public FormViewModel Form { get; set; }
}

public class FormHistoryParams
{
    /// <summary>
    /// The object that requested the history page, passed through unchanged.
    /// </summary>
    public object Sender { get; set; }
    public FormViewModel Form { get; set; }
}

public class ShareFormParams
{
    public FormViewModel Form { get; set; }
}

public class SelectTemplateInFolderParams
{
    public FolderListViewModel Folder { get; set; }
}
