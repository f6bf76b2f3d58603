/*
 * Field kinds with explicit numbers from 0 to 21, so reordering members keeps each kind's value.
 */
using System;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public enum FieldType
    {
        /// <summary>
        /// Because TextBox is 0, a FieldType that is never assigned reads as TextBox.
        /// </summary>
        TextBox = 0,

        DropDown = 1,

        Password = 2,

        TextArea = 3,

        Signature = 4,

        CheckBox = 5,

        FileAttachment = 6,

        DateTime = 7,

        Date = 8,

        Time = 9,

        Image = 10,

        CheckBoxGroup = 11,

        Table = 12,

        Sketch = 13,

        Number = 14,

        Database = 15,

        GPS = 16,

        AutoNumber = 17,

        Barcode = 18,

        eSignature = 19,

        eSignatureInitials = 20,

        Audio = 21
    }
}
