/*
 * Abstract base for components that supply a PrompterStory and react to a chosen ChoiceSection.
 */
using UnityEngine;
using Prompter.Runtime;

using NC.Game;

namespace NC.Dialogs
{
	public abstract class DialogContainer : MonoBehaviour
	{        
		abstract public PrompterStory GetStory();
		abstract public void OnChoiceSelection( ChoiceSection choice );        
	}    
}
