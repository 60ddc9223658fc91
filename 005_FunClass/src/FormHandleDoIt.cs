namespace FunClass
{
    /// <summary>Kept by the launcher's main window (BoxForm.xformHandle); it has no work of its own yet.</summary>
    public class FormHandleDoIt
    {
    }
}
