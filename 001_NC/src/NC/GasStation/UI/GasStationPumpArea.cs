/*
 * Sells gas at a pump. After Activate, holding validate spends one money unit every INPUT_DELAY
 * seconds and adds the liters that unit buys at the current night's price, capped at the tank
 * maximum. UpdateInfos reads the tank level back from the save and refreshes the scrolling
 * counters and which of the fill, full or no-money panels is shown. Hide stops accepting input
 * until the next Activate.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using NC.UI;
using NC.Save;
using NC.Inputs;
using NC.Music;

namespace NC.GasStation.UI
{
	public class GasStationPumpArea : GasStationArea
	{
		private const float SCROLL_DURATION = 0.6f;
		private const float GAS_STEPS = 0.25f;
		/// <summary>
		/// Money spent per purchase tick, and also the minimum balance needed to pump.
		/// </summary>
		private const float MONEY_PER_PRESS = 1f;
		/// <summary>
		/// Seconds between purchase ticks while validate is held.
		/// </summary>
		private const float INPUT_DELAY = 0.09f;

		[SerializeField]
		private GameObject _details_panel;

		[SerializeField]
		private UIScrollingText _price_info;

		[SerializeField]
		private UIScrollingText _volume_info;

		[SerializeField]
		private Text _volume_max_info;

		[SerializeField]
		private Image _filler;

		[SerializeField]
		private GameObject _fill_panel;

		[SerializeField]
		private GameObject _full_panel;

		[SerializeField]
		private GameObject _nomoney_panel;

		[SerializeField]
		private Color _full_color;

        [SerializeField][FMODUnity.EventRef]
		private string _sfx_use_pump;

        [SerializeField][FMODUnity.EventRef]
		private string _sfx_use_pump_loop;

        [SerializeField][FMODUnity.EventRef]
		private string _sfx_use_pump_full;

        private float _input_delay;

		private float _liters_max;
		private float _liters_current;
		private float _liters_price;
		private float _money_spent;
		/// <summary>
		/// Money spent that the wallet has not yet shown; it is reset when the wallet's animation
		/// callback runs.
		/// </summary>
		private float _money_spent_preview;
		private float _gas_for_money;
		private float _gas_previous;
		private float _price_previous;

		private bool _is_activated;
		private bool _is_used;

		protected override void Start()
		{
			base.Start ();
			_details_panel.SetActive(false);

			_full_panel.gameObject.SetActive(false);
			_nomoney_panel.gameObject.SetActive(false);
		}

		protected void Update()
		{
			if(_is_activated)
			{
				if(_liters_current < _liters_max)
				{
					if(InputManager.instance.Actions.validate.WasPressed)
					{
						MusicManager.instance.PlayEventRef(_sfx_use_pump);
						MusicManager.instance.PlayEventRef(_sfx_use_pump_loop);
						_action_panel.HighlightAction();
					}
					else if (InputManager.instance.Actions.validate.WasReleased)
						MusicManager.instance.StopEventRef(_sfx_use_pump_loop, FMOD.Studio.STOP_MODE.IMMEDIATE);

					if(InputManager.instance.Actions.validate.IsPressed)
					{
						if(SaveManager.instance.current_save.money >= MONEY_PER_PRESS)
						{
							// The delay is 0 after a release, so the first tick of a new press
							// buys at once.
							if(_input_delay > 0)
							{
								_input_delay -= Time.deltaTime;
							}
							else
							{
								_input_delay = INPUT_DELAY;
								_liters_price = _station.Data.GetGasPriceForCurrentNight();
								// Liters per money unit: at a price of 1.6, each tick adds 0.625
								// liters.
								_gas_for_money = 1 / _liters_price;

								if (SaveManager.IsLoaded && SaveManager.instance.current_save.SpendMoney(MONEY_PER_PRESS, EMoneyCategory.Gas))
								{
									_money_spent++;
									_money_spent_preview++;
									SaveManager.instance.current_save.gas += _gas_for_money;

									SaveManager.instance.current_save.gas = Mathf.Min(SaveManager.instance.current_save.gas, SaveManager.instance.current_save.GetGasTankMax());

									WalletPanel.instance.AddToWallet(-_money_spent_preview, () => {
										_money_spent_preview = 0f;
									});

									UpdateInfos(false);

									// _liters_current was just reloaded from the save and rounded
									// to one decimal by UpdateInfos.
									if (_liters_current == _liters_max)
                                    {
										MusicManager.instance.PlayEventRef(_sfx_use_pump_full);
										MusicManager.instance.StopEventRef(_sfx_use_pump_loop, FMOD.Studio.STOP_MODE.IMMEDIATE);
									}

									_station.UpdateInfos();
								}
							}
						}
					}
					else
					{
						// Releasing resets the delay so the next press buys immediately.
						_input_delay = 0f;
						FadeOutPrompt();
					}
				}
				else
				{
					if(InputManager.instance.Actions.validate.WasPressed)
                    {
						MusicManager.instance.PlayEventRef(_sfx_use_pump_full);
					}
				}
			}

			// Runs every frame, so the filler shows the tank's fraction even while the pump is not
			// active.
			_filler.fillAmount = _liters_current / _liters_max;
		}

		private void FadeOutPrompt()
		{
			_action_panel.StopHighlightAction();
		}

		public override void Show ()
		{
			base.Show ();

			_details_panel.SetActive(true);

			UpdateInfos(true);
		}

		private void UpdateInfos(bool init)
		{
			// power is the remaining tank capacity; it stays at 25 when no save is loaded.
			float power = 25f;
			if(SaveManager.IsLoaded)
			{
				_liters_max = SaveManager.instance.current_save.GetGasTankMax();
				_liters_current = SaveManager.instance.current_save.gas;
				power = Mathf.Max (0f, _liters_max - _liters_current);
				_liters_current = (float)Math.Round(_liters_current, 1);
			}
			_volume_max_info.text = string.Format("{0:0.##}", _liters_max);

			if(init)
			{
				_volume_info.Init(_liters_current, GAS_STEPS);
				_price_info.Init(_money_spent, MONEY_PER_PRESS);
			}
			else
            {
				_volume_info.SetValue(_liters_current, SCROLL_DURATION);
				_price_info.SetValue(_money_spent, SCROLL_DURATION);
			}

			// Lacking money takes priority over a full tank when choosing which panel to show.
			if(SaveManager.instance.current_save.money < MONEY_PER_PRESS)
			{
				_fill_panel.SetActive(false);
				_full_panel.gameObject.SetActive(false);
				_nomoney_panel.gameObject.SetActive(true);
			}
			else if(power <= 0)
			{
				_fill_panel.SetActive(false);
				_full_panel.gameObject.SetActive(true);
				_nomoney_panel.gameObject.SetActive(false);
				_volume_info.Text.color = _full_color;
				FadeOutPrompt();
			}
			else
			{
				_fill_panel.SetActive(true);
				_full_panel.gameObject.SetActive(false);
				_nomoney_panel.gameObject.SetActive(false);
				_volume_info.Text.color = Color.white;
			}
		}

		public override void Hide ()
		{
			base.Hide ();

			_details_panel.SetActive(false);

			_is_activated = false;
		}

		public override void Activate()
		{
			_is_activated = true;
		}
	}
}
