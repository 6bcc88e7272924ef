/*
 * Lets an object export its attributes as a Hashtable and import them again, with an editor-mode
 * flag on import.
 */
using System.Collections;
namespace GarroTix.NetworkedCombatSystem
{
    public interface IEditorObjectAttributes
    {
        Hashtable GetAttributes();
        void SetAttributes(Hashtable data, bool editorMode);
    }

}
