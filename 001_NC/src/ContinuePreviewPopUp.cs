/*
 * Popup type that derives from the project's UIPopUp base and adds no members.
 */
using UnityEngine;

public class ContinuePreviewPopUp : NC.UI.UIPopUp
{   

}
