/*
 * Property-grid type editor that passes a value to an ICustomEditor and offers a modal edit button
 * only for writable properties on a real instance. The editor sits in a static field, so the last
 * MyEditor(editor) call supplies it to every instance, even those built by the parameterless
 * constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace KeyboardOverdrive.Controls {
    public class MyEditor : UITypeEditor
    {
        private static ICustomEditor editor;

        public MyEditor() {
        }
        public MyEditor(ICustomEditor editor)
        {
            MyEditor.editor = editor;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance != null && !context.PropertyDescriptor.IsReadOnly)
                return UITypeEditorEditStyle.Modal;
            else
                return UITypeEditorEditStyle.None;
        }

        [RefreshProperties(RefreshProperties.All)]
        public override object  EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (editor != null)
            {
                // With no editor registered, the value returns unchanged.
                value = editor.EditScript(value);
            }
            return value;
        }
    }
}
