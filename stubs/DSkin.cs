// Stand-in for the DSkin skin library, which no registry serves: each type is a thin subclass of
// its Windows Forms twin, so the window runs with the plain Windows Forms look.
using System.Windows.Forms;

namespace DSkin.Forms
{
    public class DSkinForm : Form { }
}

namespace DSkin.Controls
{
    public class DSkinPanel : Panel { }

    public class DSkinComboBox : ComboBox { }

    public class DSkinTextBox : TextBox { }

    public class DSkinCheckBox : CheckBox { }
}
