using NC.GasStation;
using NC.GasStation.UI;
using NC.I18N;
using NC.Investigation;
using NC.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NC.Tests.Faults
{
    /// <summary>A winning scratch ticket's level is its prize's tier (1 = the smallest prize).</summary>
    [Collection("engine")]
    public class GasStationFaultTests : FaultTestBase
    {
        [Fact]
        public void Ticket_SmallestPrizeIsTheLowWinLevel()
        {
            // A fixed seed keeps any random draw made during the purchase the same on every run.
            UnityEngine.Random.InitState(3);
            const EGasStationShopChoice type = EGasStationShopChoice.ticket_versailles;
            Configure(p =>
            {
                p.default_language = eLanguage.eng;
                p.money_props = ScriptableObject.CreateInstance<MoneyProperties>();
                p.money_props.starting_money_bank = 100f;
                p.gas_station_props = ScriptableObject.CreateInstance<GasStationProperties>();
                // A sure win of the smallest of three prizes.
                p.gas_station_props.items = new[] { new ShopItemStats { type = type, price = 2f, gains = new[] {
                    new ShopItemGainStats { probability = 1f, gain = 5f },
                    new ShopItemGainStats { probability = 0f, gain = 20f },
                    new ShopItemGainStats { probability = 0f, gain = 100f } } } };
                p.investigation = ScriptableObject.CreateInstance<InvestigationProperties>();
                p.investigation.difficulties = Difficulty(1f);
            });
            Make<LocalizationManager>(m => Set(m, "_lang_holder", Resources.Load<LangHolder>("LangHolder"))).ChangeLang(eLanguage.eng);
            LoadNewSave(0);
            Make<WalletPanel>(w => Set(w, "_money_text", new GameObject("money").AddComponent<TextMeshProUGUI>()));
            GameObject ticket_object = new GameObject("ticket");
            // Made inactive before the panel is added, so the panel's Awake waits until its fields
            // are set below.
            ticket_object.SetActive(false);
            ScratchTicketPanel ticket = ticket_object.AddComponent<ScratchTicketPanel>();
            ticket._ticket_type = type;
            Set(ticket, "_price", new GameObject("price").AddComponent<TextMeshProUGUI>());
            Set(ticket, "_gain", new GameObject("gain").AddComponent<TextMeshProUGUI>());
            Set(ticket, "_raw", new GameObject("raw").AddComponent<RawImage>());
            ScratchTicketViewPanel view = Make<ScratchTicketViewPanel>(v => Set(v, "_tickets", new[] { ticket }));
            GasStationPanel station = Make<GasStationPanel>(s => Set(s, "_scratch_ticket_view", view));

            // The ticket is bought through the station, which hands the drawn ticket to the view
            // set as its "_scratch_ticket_view".
            station.BuyTicket(type, null);

            // The drawn ticket is read back from the view's private "_data".
            ScratchTicketObject bought = (ScratchTicketObject)Get(view, "_data");
            Assert.Equal(5f, bought.money);
            // Tiers count from 1: the first of the three gains, 5 of 5, 20 and 100, gives level 1,
            // not 0.
            Assert.Equal(1, bought.gain_level);
        }
    }
}
