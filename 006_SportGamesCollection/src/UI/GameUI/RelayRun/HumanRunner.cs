/*
 * Connects a human player's Rewired input to the relay runner: sprint and switch presses are read
 * as button-down edges of named actions. Each handover QTE shows a random direction prompt, times
 * the matching press and grades it. The grade goes through SetQTE to both the base runner and the
 * result display, so SetQteController must be called before the first handover.
 */
using System.Collections;
using SportGamesCollection.GameLogic;
using static SportGamesCollection.GameLogic.GameLogicModeRunningRelay;
using System;
using System.Collections.Generic;
using Rewired;
using SportGamesCollection.PuzzleLogic;
using VALTERO.Logging;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace SportGamesCollection.UI.GameUI.RelayRun
{
	public class HumanRunner : Runner
	{
		private readonly string sprintActionName;
		private readonly string switchActionName;
		private readonly Player player;
		private RunningRelayQualityQTEUIController qteController;
		private readonly RunningRelayUIController.QTEActions qteActions;
		private readonly float perfectPressTime;
		private readonly float goodPressTime;
		private RunningRelayQTEResultController resultController;

		public HumanRunner(RunningRelayPlayerState playerState, string sprintActionName, string switchActionName, RunningRelayUIController.QTEActions qteActions, float perfectPressTime, float goodPressTime) : base(playerState)
		{
			this.sprintActionName = sprintActionName;
			this.switchActionName = switchActionName;
			// The Rewired player is looked up once, from the id in the player's description.
			this.player = ReInput.players.GetPlayer(PlayerState.Description.ControllingReWiredPlayerId);
			this.qteActions = qteActions;
			
			this.perfectPressTime = perfectPressTime;
			this.goodPressTime = goodPressTime;
		}
		
		public void SetQteController(RunningRelayQualityQTEUIController qteController, RunningRelayQTEResultController resultController)
		{
			this.qteController = qteController;
			this.resultController = resultController;
		}
		
		protected override bool IsButtonPressed()
		{
			return player.GetButtonDown(sprintActionName);
		}
		
		protected override bool IsSecondaryButtonPressed()
		{
			return player.GetButtonDown(switchActionName);
		}

		protected override IEnumerator StartQTE(float maxPressTime)
		{
			Action<QTEResult> responseAction = (rt) =>
			{
				SetQTE(rt);
			};

			var variant = ChooseRandomQTEVariant();

			// maxPressTime sets the target's lower bound, doubles as the allowed timing offset and
			// the OK threshold, and twice it is the target's upper bound.
			yield return new SingleQTe(maxPressTime).Run(player, qteController, variant, qteActions, responseAction, perfectPressTime, goodPressTime, maxPressTime, maxPressTime*2);
		}

		protected override void SetQTE(QTEResult qteResult)
		{
			base.SetQTE(qteResult);
			resultController.ShowResult(qteResult);
		}

		private static RunningRelayQualityQTEUIController.Variant ChooseRandomQTEVariant()
		{	
			// Range with int arguments excludes the upper bound, so only 0–3 occur and the default
			// branch is not reached.
			switch (UnityEngine.Random.Range(0,4))
			{
				case 0:
					return RunningRelayQualityQTEUIController.Variant.Left;
				case 1:
					return RunningRelayQualityQTEUIController.Variant.Up;
				case 2:
					return RunningRelayQualityQTEUIController.Variant.Right;
				case 3:
					return RunningRelayQualityQTEUIController.Variant.Down;
				default :
					return RunningRelayQualityQTEUIController.Variant.Down;
			}
		}

		/// <summary>
		/// Runs one timed prompt. Its grading thresholds are copied in by Run, so GetResult only
		/// gives meaningful grades once Run has started.
		/// </summary>
		class SingleQTe
		{
			private float perfectPressTime;
			private float goodPressTime;
			private float maxPressTime;
			private readonly float maxPressTimeOffsetPercentage;

			public SingleQTe(float maxTimePressOffset)
			{
				this.maxPressTimeOffsetPercentage = maxTimePressOffset;
			}
			
			public IEnumerator Run(Player rewiredPlayer, RunningRelayQualityQTEUIController qteController, RunningRelayQualityQTEUIController.Variant correctVariant, RunningRelayUIController.QTEActions qteActions, Action<QTEResult> reactTo, float perfectPressTime, float goodPressTime, float maxPressTime, float maxTime)
			{
				this.perfectPressTime = perfectPressTime;
				this.goodPressTime = goodPressTime;
				this.maxPressTime = maxPressTime;
				qteController.Show(correctVariant);

				// Example: a maxPressTime of 0.5 gives a target press time between 0.5 and 1 s.
				var pressTime = UnityEngine.Random.Range(maxPressTime, maxTime);
				var timeout = 0.0f;
				var timingOffsetPercentage = 1f;
				var timingLocked = false;
				
				while (!timingLocked)
				{
					// Time stands still while the game is paused with timeScale 0. Otherwise it
					// advances in unscaled time, so slow motion does not stretch the prompt.
					if (Time.timeScale > 0)
					{
						timeout += Time.unscaledDeltaTime;
						var x = timeout / pressTime;
						// x is elapsed time as a fraction of the target. With a 0.8 s target and
						// maxPressTime 0.5, the prompt expires after 1.2 s without a correct
						// press.
						if (x > 1 + maxPressTimeOffsetPercentage)
						{
							qteController.Hide(true);
							reactTo(GetResult(maxPressTime * 2));
							break;
						}

						if (!timingLocked)
						{
							qteController.UpdateTiming(x);
							// All four direction actions are checked each frame through the enum's
							// values 0–3, and the first one pressed decides the result.
							for (var variant = 0; variant < 4 && !timingLocked; variant++)
							{
								var variantEnum = (RunningRelayQualityQTEUIController.Variant) variant;
								if (rewiredPlayer.GetButtonDown(qteActions.GetActionForQTEVariant(variantEnum)))
								{
									if (variantEnum == correctVariant)
									{
										timingLocked = true;
										// Pressing at 0.72 s of a 0.8 s target gives x 0.9 and an
										// offset of 0.1, which is then graded against the
										// thresholds.
										timingOffsetPercentage = Mathf.Abs(1 - x);
										if (timingOffsetPercentage > maxPressTimeOffsetPercentage)
										{
											// An offset past the limit is clamped to it, and the
											// limit equals maxPressTime, so a correct press still
											// grades at least OK.
											reactTo(GetResult(maxPressTimeOffsetPercentage));
											qteController.Hide(true);
										}
										else
										{
											reactTo(GetResult(timingOffsetPercentage));
											qteController.Hide(false);
										}
									}
									else
									{
										qteController.Hide(true);
										// A wrong direction is graded like a timeout, with twice
										// maxPressTime, which fails the OK test.
										reactTo(GetResult(maxPressTime * 2));
										timingLocked = true;
									}
								}
							}
						}
					}

					yield return null;
				}
			}
			
			private QTEResult GetResult(float rt)
			{
				// The first threshold the value does not exceed wins. For example, 0.1 with
				// perfect 0.05 and good 0.15 gives Good.
				if (rt <= perfectPressTime) return QTEResult.Perfect;
					
				if (rt <= goodPressTime) return QTEResult.Good;
					
				if (rt <= maxPressTime) return QTEResult.OK;
					
				return QTEResult.Poor;
			} 
		}

	}

}
