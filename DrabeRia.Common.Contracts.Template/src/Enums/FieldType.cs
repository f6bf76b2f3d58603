/*
 * Enumerates field kinds, numbered implicitly from 0 (TextBox) to 27 (Spacer); inserting or
 * reordering members changes the number of every later member.
 */
namespace DrabeRia.Common.Contracts.Template.Enums
{
    public enum FieldType
    {
        TextBox,
        DropDown,
        Password,
        TextArea,
        Signature,
        CheckBox,
        FileAttachment,
        DateTime,
        Date,
        Time,
        Image,
        CheckBoxGroup,
        Table,
        Sketch,
        Number,
        Database,
        GPS,
        AutoNumber,
        Barcode,
        eSignature,
        eSignatureInitials,
        Audio,
        Rating,
        YesNo,
        RadioGroup,
        DateMonthOnly,
        TableImage,
        Spacer
    }
}
