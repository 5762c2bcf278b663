/*
 * ScriptableObject asset, made from the editor's Create menu, that holds one difficulty level. It
 * stores the title, description, thumbnail and enum value, plus money, tip, gas and
 * document-analysis multipliers, a bank money threshold and two flags.
 */
using UnityEngine;

namespace NC.Game
{
    [CreateAssetMenu(fileName = "Difficulty", menuName = "Night Call/Game/Difficulty")]
    public class DifficultyScript : ScriptableObject
    {
        public string title;
        public string description;
        public Sprite thumbnail;
        public EDifficulty value;
        public float money_earnt_mul = 1f;
        public float money_spent_mul = 1f;
        public float tips_mul = 1f;
        public float gas_spent_mul = 1f;
        public float doc_analysis_mul = 1f;
        public int bank_money_threshold = 0;
        public bool cop_help_night3 = false;
        public bool last_chance = false;
    }
}
