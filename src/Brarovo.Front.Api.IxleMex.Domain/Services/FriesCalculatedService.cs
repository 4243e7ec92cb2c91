/*
 * Turns a sales plan fetched from a web data service into what a fries monitor shows: per-product
 * minimum and maximum levels, a basket count with a cooking degree, and planned versus actual
 * guest counts for the periods around now. UpdateIikoSalesPlan loads the plan under a lock, or
 * falls back to a stored copy, and UpdateData derives from it the interval list and the guest plan
 * map that every later calculation reads. Each GetFriesMonitorView call runs BuildView, which
 * first resets the fader, then applies any automatic interval switch, then calculates.
 * CurrentFader and CurrentServiceInterval are shared with the public setters, so manual fader or
 * interval changes affect the next view built. Product levels and baskets are calculated only
 * after a plan has been loaded; before that the view carries only time cells and an empty basket.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LoadingStatus.Checker;
using LoadingStatus.Helpers.Enums;

using Brarovo.Front.Api.IxleMex.Common;
using Brarovo.Front.Api.IxleMex.Common.Enums;
using Brarovo.Front.Api.IxleMex.Common.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Helpers;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.IxleMex.Domain.Contracts;
using Brarovo.Front.Api.IxleMex.Domain.Enums;
using Brarovo.Front.Api.IxleMex.Domain.Extensions;
using Brarovo.Front.Api.IxleMex.Domain.Helpers;
using Brarovo.Front.Api.IxleMex.Domain.IikoWebModels;
using Brarovo.Front.Api.IxleMex.Domain.Models;

namespace Brarovo.Front.Api.IxleMex.Domain.Services
{
	public class FriesCalculatedService : IFriesCalculatedService
	{
		#region Constructor

		public FriesCalculatedService(IComponentChecker<IComponentDefinitionState> pluginChecker,
									  IFriesLogger logger,
									  FriesPluginConfig friesConfig,
									  IiikoWebDataService webDataService,
									  StorageService repo,
									  IErrorParser errorParser,
									  IEventViewerHelper eventViewerHelper)
		{
			this.pluginChecker = pluginChecker;
			this.logger = logger;
			this.friesConfig = friesConfig;
			this.webDataService = webDataService;
			this.intervalList = new List<Interval>();
			this.errorParser = errorParser;
			this.eventViewerHelper = eventViewerHelper;
			// The fader multiplies every quantity below, so it starts at the configured default;
			// ResetFader and the fader setters change it later.
			this.CurrentFader = this.friesConfig.DefaultFader;
			// When exception settings are missing or give zero, the retry pause falls back to 10.
			this.RetryPause = this.friesConfig.ExceptionSettings == null ||
							  this.friesConfig.ExceptionSettings.TimeSleepWithException == 0
				? 10
				: this.friesConfig.ExceptionSettings.TimeSleepWithException;

			this.repo = repo;

			// CalculateBaskets divides by each basket size, so zero sizes are rejected here rather
			// than failing later. When FriSettings is absent, no check runs.
			if (this.friesConfig.FriSettings != null)
			{
				if (this.friesConfig.FriSettings.BasketSmall == 0)
				{
					throw new ArgumentOutOfRangeException(nameof(this.friesConfig.FriSettings.BasketSmall));
				}
				if (this.friesConfig.FriSettings.BasketMed == 0)
				{
					throw new ArgumentOutOfRangeException(nameof(this.friesConfig.FriSettings.BasketMed));
				}
				if (this.friesConfig.FriSettings.BasketLarge == 0)
				{
					throw new ArgumentOutOfRangeException(nameof(this.friesConfig.FriSettings.BasketLarge));
				}
			}

			// The constructor does not throw for a missing storage or terminal code; it only marks
			// the iikoWeb component as errored.
			if (repo == null || string.IsNullOrEmpty(friesConfig.PluginSettings.TerminalCode))
			{
				var wsComponent = CheckerHelper.GetComponentDefinitionByStateId(this.pluginChecker, ComponentDefinitionStateId.iikoWeb);
				ComponentDefinitionHelper.Error(wsComponent, "Данные с iikoWeb не доступны.");
			}

			// The setting is taken as seconds, so 300 gives a switch window of five minutes before
			// each interval start.
			automaticTime = new TimeSpan(0, 0, friesConfig.SwitchMenu.AutomaticTime);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Set by SetNextServicePlan, SetServicePlan or AutomaticIntervalSwitching. While it is
		/// null, GetLevelFriesView and SetNextServicePlan use the interval that matches the clock.
		/// </summary>
		public IikoWebModels.Interval CurrentServiceInterval { get; private set; }

		public decimal CurrentFader { get; private set; }

		/// <summary>
		/// The time of day at which ResetFader puts the fader back to default; it is refreshed by
		/// every UpdateData call.
		/// </summary>
		public TimeSpan FaderResetTime { get; private set; } = TimeSpan.Zero;

		public int RetryPause { get; private set; }

		/// <summary>
		/// Set when the web API threw its own exception; HasWarning, GetWarningMessage and
		/// SetNextServicePlan read it.
		/// </summary>
		public bool IikoWebUnavailable { get; set; }

		public bool CachedSalesPlanIsSet { get; set; }

		public bool IsIikoWebReturnedHttpUnsuccessfulCode { get; set; }

		#endregion

		#region Methods

		public FriesMonitorView GetFriesMonitorView(DateTime currentTime)
		{
			return BuildView(currentTime);
		}

		List<LevelFriesData> CalculateFriesLevel(IikoWebModels.IikoServicePlan currentServicePlan, DateTime currentTime)
		{
			// Per product, quantity = AdjustedQuantity × StorageTimeMinutes ÷ period length ×
			// fader. With AdjustedQuantity 30, a storage time of half a period and fader 1.2, this
			// gives 18. Min and max then scale it by the global tray factors from FriSettings, not
			// by each product's own MinInTray and MaxInTray.
			var fries = IikoSalesPlanToLevelFriesData(currentServicePlan, currentTime);

			fries.ForEach(item =>
			{
				var quantity = item.AdjustedQuantity * item.StorageTimeMinutes / Constants.PeriodIntervalInMinutes * CurrentFader;

				item.MinVal = (quantity * friesConfig.FriSettings.MinInTray).RoundBy(item.Rounding);
				item.MaxVal = (quantity * friesConfig.FriSettings.MaxInTray).RoundBy(item.Rounding);
			});

			this.SerializeWithLog(fries, $"Сalculated fries levels result(interval: {currentServicePlan.IntervalIndex}, currentFader: {CurrentFader})");

			return fries;
		}

		/// <summary>
		/// Only products that have a preparation value at the current period string and that list
		/// this interval index among their serve intervals are kept. Their order follows
		/// salesPlan.ProductItems.
		/// </summary>
		List<LevelFriesData> IikoSalesPlanToLevelFriesData(IikoServicePlan currentServicePlan, DateTime currentTime)
		{
			var intervalIndex = currentServicePlan.IntervalIndex;
			var currentPeriod = currentTime.ToIikoDnTimeString();
			var currentPlans = GetActualProductIdForInterval(currentServicePlan, currentPeriod);

			var productIds = currentPlans.Select(p => p.ProductId).ToList();

			// GetValueOrDefault turns a missing period into a quantity of 0, so the product still
			// appears with zero levels.
			return salesPlan.ProductItems.Where(i => productIds.Contains(i.ProductId) && i.ServeIntervals.Contains(intervalIndex)).Select(p => new LevelFriesData
			{
				Id = p.ProductId,
				Name = p.Name,
				StorageTimeMinutes = p.StorageTimeMinutes,
				MaxInTray = p.MaxInTray,
				MinInTray = p.MinInTray,
				TextColor = p.TextColor,
				BgColor = p.BgColor,
				Rounding = p.Rounding,
				AdjustedQuantity = GetPreparedPlan(currentPlans, p.ProductId, currentPeriod).GetValueOrDefault()
			}).ToList();
		}

		/// <summary>
		/// A plan is kept when any of its values has a time equal to the period string, so products
		/// with no entry for this period drop out of the levels.
		/// </summary>
		List<PreparationPlan> GetActualProductIdForInterval(IikoServicePlan currentServicePlan, string currentPeriod)
		{
			return currentServicePlan.PreparationPlans.Where(p => p.Values.Any(t => t.Time == currentPeriod)).ToList();
		}

		int? GetPreparedPlan(List<PreparationPlan> currentPlans, string productId, string currentPeriod)
		{
			// When several plans share a product id, the first plan decides; a null result is
			// logged and becomes 0 in the caller.
			var matchedPeriod = currentPlans.Where(p => p.ProductId == productId).Select(v => v.Values.FirstOrDefault(i => i.Time == currentPeriod)).FirstOrDefault();

			if (matchedPeriod == null)
			{
				logger.Warn("Not found period " + currentPeriod + " for product " + productId);
				return null;
			}

			return matchedPeriod.AdjustedQuantity;
		}

		private BasketsLevel CalculateBaskets(IikoFriesLevels levels, DateTime currentTime)
		{
			var currentPeriod = currentTime.ToIikoDnTimeString();
			// Exactly one value must match the period. None or several return null, which
			// ToBasketInfos turns into an empty basket info. If the levels or their values are
			// null, the count falls through as zero.
			var matchedPeriod = levels?.Values?.Where(p => p.Time == currentPeriod).ToList();

			if (matchedPeriod != null && !matchedPeriod.Any())
			{
				logger.Warn($"Not found period {currentPeriod} for calculated baskets level.");
				return null;
			}

			if (matchedPeriod != null && matchedPeriod.Count() > 1)
			{
				logger.Warn($"Found few {matchedPeriod.Count()} records baskets level for periods {currentPeriod}.");
				return null;
			}

			decimal adjustedQuantity = matchedPeriod?.First().AdjustedQuantity ?? 0;

			// Unlike the per-product levels, this is not divided by the period length.
			var finalQty = adjustedQuantity * friesConfig.FriSettings.StorageTimeMinutes * CurrentFader;
			var numSmall = finalQty / friesConfig.FriSettings.BasketSmall;
			var numMed = finalQty / friesConfig.FriSettings.BasketMed;
			var numLarge = finalQty / friesConfig.FriSettings.BasketLarge;

			var levelsLogs = new BasketsLevelsLog
			{
				AdjustedQuantity = adjustedQuantity,
				FinalQty = finalQty,
				BasketSmall = friesConfig.FriSettings.BasketSmall,
				BasketMed = friesConfig.FriSettings.BasketMed,
				BasketLarge = friesConfig.FriSettings.BasketLarge,
				NumSmall = numSmall,
				NumMed = numMed,
				NumLarge = numLarge,
				StorageTimeMinutes = friesConfig.FriSettings.StorageTimeMinutes,
				CurrentFader = CurrentFader,
				MaxMode1 = friesConfig.FriSettings.MaxMode1,
				MaxMode2 = friesConfig.FriSettings.MaxMode2,
				MaxMode3 = friesConfig.FriSettings.MaxMode3,
			};

			this.SerializeWithLog(levelsLogs, "Сalculated baskets result");

			// Counts are rounded to whole numbers before the mode limits are compared. For
			// example, finalQty 1000 with a small basket of 400 gives 2.5, which rounds up to 3;
			// with MaxMode1 of 3 the result is Low with 3 baskets.
			numSmall = numSmall.RoundToNearestIntHalfUp();
			numMed = numMed.RoundToNearestIntHalfUp();
			numLarge = numLarge.RoundToNearestIntHalfUp();

			var result = new { numSmall, numMed, numLarge };
			this.SerializeWithLog(result, "Rounded size values");

			var basketsLevel = new BasketsLevel();
			// Modes are tried from small to large baskets, and the first that fits wins. Medium
			// and large both report Middle; only when the large count exceeds MaxMode3 does the
			// result become High, still reported in large baskets.
			if (numSmall <= friesConfig.FriSettings.MaxMode1)
			{
				basketsLevel.DegreePrepared = CookingLevelsEnum.Low;
				basketsLevel.BasketsQuantity = numSmall.RoundBy(0.5m);
			}
			else if (numMed <= friesConfig.FriSettings.MaxMode2)
			{
				basketsLevel.DegreePrepared = CookingLevelsEnum.Middle;
				basketsLevel.BasketsQuantity = numMed.RoundBy(0.5m);
			}
			else if (numLarge <= friesConfig.FriSettings.MaxMode3)
			{
				basketsLevel.DegreePrepared = CookingLevelsEnum.Middle;
				basketsLevel.BasketsQuantity = numLarge.RoundBy(0.5m);
			}
			else
			{
				basketsLevel.DegreePrepared = CookingLevelsEnum.High;
				basketsLevel.BasketsQuantity = numLarge.RoundBy(0.5m);
			}

			return basketsLevel;
		}

		public void UpdateIikoSalesPlan()
		{
			// This method temporarily locked because it updates a frame of allowable Fry overproduction and this process 
			// is taking place in the UpdateIikoSalesPlanThread thread
			// And this method is called in WorkThread
			lock (this.syncRoot)
			{
				try
				{
					// On success, every warning flag is cleared. UpdateData must run before
					// UpdateServicePlanInCache because IsLastServingInterval reads the interval
					// list it builds.
					salesPlan = webDataService.GetSalesPlan();
					IikoWebUnavailable = false;
					IsIikoWebReturnedHttpUnsuccessfulCode = false;
					CachedSalesPlanIsSet = false;
					UpdateData();
					UpdateServicePlanInCache(salesPlan);
					var wsComponent = CheckerHelper.GetComponentDefinitionByStateId(pluginChecker, ComponentDefinitionStateId.iikoWeb);
					ComponentDefinitionHelper.Success(wsComponent);
				}
				catch (CloudApi.Client.HttpUnsuccessfulStatusCodeException httpEx)
				{
					// An HTTP error status means the service answered, so the result is reported
					// as a coded error rather than as unavailability, and it is not rethrown.
					IikoWebUnavailable = false;
					IsIikoWebReturnedHttpUnsuccessfulCode = true;
					logger.Error("Http error while updating sales plan: " + httpEx.Message);
					// The message text depends on the response body. A body that cannot be parsed
					// uses the exception message; the known terminal-not-found text maps to the
					// TerminalNotFound key; any other error message is passed to the parser as it
					// is.
					var serializeData = SerializeHelper.Deserialize<IikoErrorInfo>(httpEx.ResponseBody);
					if (serializeData == null)
					{
						iikoWebHttpUnsuccessfulCodeMessage = errorParser.GetExternalErrorText(httpEx.Message, friesConfig.PluginSettings.TerminalCode);
					}
					else
					{
						if (string.Equals(serializeData.errorMessage, "Terminal with provided code not found!", StringComparison.CurrentCultureIgnoreCase))
						{
							iikoWebHttpUnsuccessfulCodeMessage = errorParser.GetExternalErrorText("TerminalNotFound", friesConfig.PluginSettings.TerminalCode);
						}
						else
						{
							iikoWebHttpUnsuccessfulCodeMessage = errorParser.GetExternalErrorText(serializeData.errorMessage, friesConfig.PluginSettings.TerminalCode);
						}
						
					}
					// When the parsed text equals the key or the raw exception message, it is
					// written alone, so the same text is not repeated twice in the event log.
					if (string.Equals(iikoWebHttpUnsuccessfulCodeMessage, "TerminalNotFound", StringComparison.CurrentCultureIgnoreCase)
						|| string.Equals(iikoWebHttpUnsuccessfulCodeMessage, httpEx.Message, StringComparison.CurrentCultureIgnoreCase))
					{
						eventViewerHelper?.WriteError(iikoWebHttpUnsuccessfulCodeMessage ?? string.Empty);
					}
					else
					{
						eventViewerHelper?.WriteError(iikoWebHttpUnsuccessfulCodeMessage + "\r\n" + httpEx.Message);
					}

					var msgForComponents = iikoWebHttpUnsuccessfulCodeMessage;

					if (string.IsNullOrWhiteSpace(msgForComponents))
					{
						msgForComponents = "Данные с iikoWeb недоступны.";
					}

					var wsComponent = CheckerHelper.GetComponentDefinitionByStateId(pluginChecker, ComponentDefinitionStateId.iikoWeb);
					// The component is marked as a warning only while its status is still Unknown,
					// so a state already set by the checker is left as it is.
					if (wsComponent.State.Status == Status.Unknown)
					{
						// Пытаемся бороться, когда параллельно чекер пишет стейты, т.к. это может вообще запортить и сделает невалидным весь статус
						ComponentDefinitionHelper.Warning(wsComponent, msgForComponents);
					}

					// Falls back to the stored plan so the monitor keeps calculating from the last
					// saved data.
					TryLoadCachedSalesPlan();
				}
				catch (IikoWebApiException iikoEx)
				{
					// Unlike the HTTP case, this marks the service as unavailable, loads the
					// stored plan, and still rethrows to the caller.
					IikoWebUnavailable = true;
					IsIikoWebReturnedHttpUnsuccessfulCode = false;
					logger.Warn("Iiko web API exception: " + iikoEx.Message);
					TryLoadCachedSalesPlan();
					throw;
				}
				catch (Exception ex)
				{
					// Other failures do not touch the flags and do not fall back to the cache;
					// they report and rethrow.
					logger.Error("Unexpected error in UpdateIikoSalesPlan: " + ex);
					eventViewerHelper?.WriteError($"Данные с iikoWeb недоступны\r\n{ex.Message}");

					var wsComponent = CheckerHelper.GetComponentDefinitionByStateId(pluginChecker, ComponentDefinitionStateId.iikoWeb);
					if (wsComponent.State.Status == Status.Unknown)
					{
						// Пытаемся бороться, когда параллельно чекер пишет стейты, т.к. это может вообще запортить и сделает невалидным весь статус
						ComponentDefinitionHelper.Warning(wsComponent, "Данные с iikoWeb недоступны.");
					}

					throw;
				}
			}
		}

		/// <summary>
		/// This runs inside the lock taken by UpdateIikoSalesPlan. It swallows every failure: a
		/// missing stored plan or a failing UpdateData leaves salesPlan null, which makes BuildView
		/// skip the product and basket calculations.
		/// </summary>
		void TryLoadCachedSalesPlan()
		{
			try
			{
				var cachedSalesPlan = repo.GetStoredSalesPlan();

				if (cachedSalesPlan != null)
				{
					this.salesPlan = cachedSalesPlan;
					CachedSalesPlanIsSet = true;

					UpdateData();

					var wsComponent = CheckerHelper.GetComponentDefinitionByStateId(this.pluginChecker, ComponentDefinitionStateId.iikoWeb);
					if (wsComponent.State.Status == Status.Unknown)
					{
						// Пытаемся бороться, когда параллельно чекер пишет стейты, т.к. это может вообще запортить и сделает невалидным весь статус
						ComponentDefinitionHelper.Warning(wsComponent, "Данные с iikoWeb недоступны.");
					}

					return;
				}

				this.salesPlan = null;
				CachedSalesPlanIsSet = false;
				// Thrown only so that the catch below applies the same clearing and warning as a
				// storage failure.
				throw new Exception("Данные с iikoWeb недоступны");
			}
			catch (Exception)
			{
				this.salesPlan = null;
				CachedSalesPlanIsSet = false;
				var wsComponent = CheckerHelper.GetComponentDefinitionByStateId(pluginChecker, ComponentDefinitionStateId.iikoWeb);
				if (wsComponent.State.Status == Status.Unknown)
				{
					// Пытаемся бороться, когда параллельно чекер пишет стейты, т.к. это может вообще запортить и сделает невалидным весь статус
					ComponentDefinitionHelper.Warning(wsComponent, "Данные с iikoWeb недоступны.");
				}
			}
		}

		void UpdateData()
		{
			// The fader reset time is asked of the service for the plan just loaded.
			this.FaderResetTime = this.GetFaderResetTime();
			this.intervalList = GetServicePlans(salesPlan?.Transactions, salesPlan?.Intervals);
			// Drops the first character of each transaction key and keeps the remaining text,
			// which the time-cell methods look up by ToIntervalString. Two keys that become equal
			// after this would make ToDictionary throw.
			this.guestsPlanMap = salesPlan?.Transactions.Select(kvp => new KeyValuePair<string, int>(kvp.Key.Substring(1), kvp.Value)).ToDictionary(key => key.Key, value => value.Value);
		}

		List<Interval> GetServicePlans(Dictionary<string, int> transactions, List<Interval> intervals)
		{
			var result = new List<Interval>();
			// ToList copies only the list; the Interval objects are the plan's own and are filled
			// in place.
			var intervalsClone = intervals.ToList();
			foreach (var interval in intervalsClone)
			{
				// A missing start or end falls back to the first or last transaction key with its
				// first character dropped. With no transactions, First or Last throws.
				if (interval.StartTime == null)
				{
					interval.StartTime = transactions.First().Key.Substring(1);
				}
				if (interval.EndTime == null)
				{
					interval.EndTime = transactions.Last().Key.Substring(1);
				}
				result.Add(interval);
			}
			return result;
		}

		TimeSpan GetFaderResetTime()
		{
			TimeSpan? faderResetTime = webDataService.GetFaderResetTime(salesPlan);
			// When the service gives no time, zero is used, so the fader resets at around
			// midnight.
			if (faderResetTime == null)
			{
				logger.Error($"{this.GetType().Name}:GetFaderResetTime: An error occurred while getting the restaurant start time from Iiko. " +
							  $"The default value will be used: {TimeSpan.Zero:hh\\:mm})");
				return TimeSpan.Zero;
			}

			return faderResetTime.Value;
		}
		FriesMonitorView BuildView(DateTime currentTime)
		{
			// The fader reset and the automatic switch run first so that the values calculated
			// below use the updated fader and interval.
			ResetFader(currentTime);
			AutomaticIntervalSwitching(currentTime);
			var currentInterval = currentTime.ToStartInterval();

			List<LevelFriesData> friesLevelsData = new List<LevelFriesData>();
			var basketInfo = new BasketsLevel();

			if (salesPlan != null)
			{
				friesLevelsData = GetLevelFriesView(currentInterval);
				// salesPlan.FriesLevels are matched against the same interval time as the product
				// levels.
				basketInfo = CalculateBaskets(salesPlan?.FriesLevels, currentInterval);
			}

			return new FriesMonitorView
			{
				FriesLevels = ToFriesLevels(friesLevelsData),
				CurrentInterval = GetCurrentIntervalVisitors(currentInterval, this.CurrentFader),
				NextHourIntervals = GetNextHourIntervals(currentInterval),
				PrevHourIntervals = GetPrevHourIntervals(currentInterval),
				BasketsLevels = this.ToBasketInfos(basketInfo),
				ShowWarning = this.HasWarning(),
				WarningMessage = this.GetWarningMessage()
			};
		}

		public bool HasWarning()
		{
			// Both flags can be raised by UpdateIikoSalesPlan; only a successful update clears
			// them.
			return this.IikoWebUnavailable || this.IsIikoWebReturnedHttpUnsuccessfulCode;
		}

		public string GetWarningMessage()
		{
			// Unavailability takes precedence over an HTTP error message when both flags are set.
			if (this.IikoWebUnavailable)
			{
				return errorParser.GetExternalErrorText("IikoWebUnavalibaleMessage", null);
			}
			if (this.IsIikoWebReturnedHttpUnsuccessfulCode)
			{
				return this.iikoWebHttpUnsuccessfulCodeMessage;
			}
			return string.Empty;
		}

		List<LevelFriesData> GetLevelFriesView(DateTime currentIntervalTime)
		{
			var result = new List<LevelFriesData>();
			// A chosen interval overrides the clock. The matching service plan must exist, or the
			// view build throws.
			var currentInterval = CurrentServiceInterval ?? GetCurrentInterval(currentIntervalTime);
			var currentServicePlan = salesPlan.IikoServicePlans.FirstOrDefault(plan => plan.IntervalIndex == currentInterval.Index);

			if (currentServicePlan == null)
			{
				throw new InvalidOperationException("Current service plan not found.");
			}

			var isClosedTime = IsClosedTime(currentIntervalTime);

			if (isClosedTime)
			{
				// Outside working hours, the levels are calculated at the last active period and
				// then zeroed, so the product list stays on screen with empty values.
				var closedTime = GetLastActiveIntervalTime();
				result = CalculateFriesLevel(currentServicePlan, closedTime);
				foreach (var levelFriesData in result)
				{
					levelFriesData.AdjustedQuantity = 0;
					levelFriesData.MinVal = 0;
					levelFriesData.MaxVal = 0;
				}

				// The detailed log with the serialized plan is written once per closed spell; the
				// short log below is written on every call.
				if (!this.isLoggedNonWorkingServicePlan)
				{
					this.isLoggedNonWorkingServicePlan = true;
					logger.Warn($"[{nameof(FriesCalculatedService)}|{nameof(this.GetLevelFriesView)}] "
								+ $"(non-working hours of the restaurant.) levelFriesData found: {result.Count}."
								+ $"ClosedTime: {closedTime:O}. "
								+ $"ServicePlan: {SerializeHelper.SerializeWithNewLine(currentServicePlan)}. "
								+ $"Current interval {currentInterval.Index} for close time {closedTime}");
				}

				logger.Warn($"[{nameof(FriesCalculatedService)}|{nameof(this.GetLevelFriesView)}] "
					+ $"(non-working hours of the restaurant.) levelFriesData found: {result.Count}."
					+ $"ClosedTime: {closedTime:O}. "
					+ $"Current interval {currentInterval.Index} for close time {closedTime}");
			}
			else if (IsSwitchManual(currentIntervalTime, currentServicePlan) && friesConfig.SwitchMenu.ShowInterval == ShowInterval.Current)
			{
				// While the chosen interval is coming up: products found in both intervals show
				// the current interval's values and are listed first, in next-interval order.
				// Products only in the next interval follow with that interval's values. Products
				// only in the current interval are left out.
				var intervalNext = GetFirstNextPeriodInterval(currentIntervalTime, currentServicePlan);
				var current = salesPlan.IikoServicePlans.FirstOrDefault(i => i.IntervalIndex == GetCurrentInterval(currentIntervalTime).Index);
				var intervalCurrent = CalculateFriesLevel(current, currentIntervalTime);
				var intervalNextList = CalculateFriesLevel(currentServicePlan, intervalNext);

				foreach (var item in intervalNextList.ToList())
				{
					var intervalCurrentItem = intervalCurrent.FirstOrDefault(p => p.Id == item.Id);
					if (intervalCurrentItem != null)
					{
						intervalNextList.Remove(item);
						result.Add(intervalCurrentItem);
					}
				}

				result.AddRange(intervalNextList);

			}
			else
			{
				result = CalculateFriesLevel(currentServicePlan, currentIntervalTime);
			}

			// Reopening clears the flag so the next closed spell logs its details again.
			if (!isClosedTime && this.isLoggedNonWorkingServicePlan)
			{
				this.isLoggedNonWorkingServicePlan = false;
			}

			return result;
		}

		DateTime GetLastActiveIntervalTime()
		{
			// DateTime.Parse of a time-only string gives today's date. The result is the start of
			// the last period before the highest-index interval ends.
			var time = DateTime.Parse(salesPlan.Intervals.OrderBy(interval => interval.Index).Last().EndTime);
			return time.Subtract(TimeSpan.FromMinutes(Constants.PeriodIntervalInMinutes));
		}

		List<FriesLevel> ToFriesLevels(List<LevelFriesData> levelFriesData)
		{
			return levelFriesData.Select(l => new FriesLevel
			{
				Id = l.Id,
				MinVal = l.MinVal,
				MaxVal = l.MaxVal,
				Name = l.Name,
				TextColor = l.TextColor,
				BgColor = l.BgColor
			}).ToList();
		}

		/// <summary>
		/// Opening and closing times come from the first and last list entries, not from the
		/// ordering by index. For 10:00 to 22:00, both 09:59 and 22:00 count as closed. When
		/// closing is earlier than opening, for example 10:00 to 02:00, only the span from 02:00 up
		/// to 10:00 counts as closed.
		/// </summary>
		bool IsClosedTime(DateTime interval)
		{
			var currentTime = TimeSpan.FromHours(interval.Hour) + TimeSpan.FromMinutes(interval.Minute);

			var openTime = TimeSpan.Parse(intervalList.FirstOrDefault()?.StartTime);
			var closedTime = TimeSpan.Parse(intervalList.LastOrDefault()?.EndTime);

			if (closedTime < openTime)
			{
				if (currentTime >= closedTime && currentTime < openTime)
				{
					logger.Info($"IsClosedTime: non-working hours of the restaurant. Open in {openTime} - {closedTime}. Current {currentTime}");
					return true;
				}
			}
			else if (currentTime < openTime || currentTime >= closedTime)
			{
				logger.Info($"IsClosedTime: non-working hours of the restaurant. Open in {openTime} - {closedTime}. Current {currentTime}");
				return true;
			}

			return false;
		}

		BasketsLevelInfo ToBasketInfos(BasketsLevel info)
		{
			var result = new BasketsLevelInfo();

			if (info == null)
			{
				return result;
			}

			// Only the three known degrees are copied; any other value leaves the degree at its
			// default.
			switch (info.DegreePrepared)
			{
				case CookingLevelsEnum.Low:
					result.DegreePrepared = CookingLevelsEnum.Low;
					break;

				case CookingLevelsEnum.Middle:
					result.DegreePrepared = CookingLevelsEnum.Middle;
					break;

				case CookingLevelsEnum.High:
					result.DegreePrepared = CookingLevelsEnum.High;
					break;
			}

			result.BasketsQuantity = info.BasketsQuantity;

			return result;
		}

		List<TimeIntervalCell> GetNextHourIntervals(DateTime currentInterval)
		{
			// Four cells are built, starting one period after the current interval. Only the
			// planned number is filled, from guestsPlanMap when the time is present.
			const int intervalCount = 4;
			var timeIntervalCells = new List<TimeIntervalCell>();
			var startInterval = currentInterval.AddMinutes(Constants.PeriodIntervalInMinutes);

			for (var i = 0; i < intervalCount; i++)
			{
				var currentIntervalString = startInterval.ToIntervalString();
				var endInterval = startInterval.AddMinutes(Constants.PeriodIntervalInMinutes);
				var cell = new TimeIntervalCell
				{
					SortIndex = i,
					Interval = $"{currentIntervalString} - {endInterval.ToIntervalString()}",
					TextColor = BackgroundColors.WhiteColor,
					BgColor = BackgroundColors.BlueColor
				};
				if (guestsPlanMap.ContainsKey(currentIntervalString))
				{
					cell.PlannedNumber = guestsPlanMap[currentIntervalString];
				}

				startInterval = endInterval;
				timeIntervalCells.Add(cell);
			}

			return timeIntervalCells;
		}

		List<TimeIntervalCell> GetPrevHourIntervals(DateTime currentInterval)
		{
			const int intervalCount = 4;
			var timeIntervalCells = new List<TimeIntervalCell>();
			// Starts sixty minutes back and steps by the period length, building four cells. Cells
			// that are in the plan also get the actual orders, the deviation percentage and a
			// colour.
			var startInterval = currentInterval.AddMinutes(-60);

			for (var i = 0; i < intervalCount; i++)
			{
				var currentIntervalString = startInterval.ToIntervalString();
				var endInterval = startInterval.AddMinutes(Constants.PeriodIntervalInMinutes);
				var cell = new TimeIntervalCell
				{
					SortIndex = i,
					Interval = $"{currentIntervalString} - {endInterval.ToIntervalString()}",
					TextColor = BackgroundColors.BlackColor
				};
				if (guestsPlanMap.ContainsKey(currentIntervalString))
				{
					var plannedNumber = guestsPlanMap[currentIntervalString];
					cell.ActualNumber = GetPastOrdersCached(startInterval, endInterval);
					cell.PlannedNumber = plannedNumber;
					cell.ActualNumberPercentage = GetActualNumberPercentage(plannedNumber, cell.ActualNumber);
					cell.Percentage = CreatePercentageString(cell.ActualNumberPercentage);
					cell.BgColor = GetPrevIntervalBackgroundColor(cell.ActualNumberPercentage, plannedNumber < cell.ActualNumber,
						friesConfig.FriSettings.PercentageThreshold);
				}
				else
				{
					cell.BgColor = BackgroundColors.GreenColor; // Зеленый фон для интервалов, не входящих в план. Считаем, что гостей не было.
				}

				startInterval = endInterval;
				timeIntervalCells.Add(cell);
			}

			return timeIntervalCells;
		}

		int GetPastOrdersCached(DateTime prevInterval, DateTime nextInterval)
		{
			// Keyed by date and period start, so the same period on different days is cached
			// separately. Nothing in this class removes entries.
			var key = $"{prevInterval:yyyy-MM-dd} {prevInterval.ToIntervalString()}";

			if (pastOrdersMap.ContainsKey(key))
			{
				return pastOrdersMap[key];
			}

			var res = 0;
			try
			{
				res = webDataService.GetPastOrders(prevInterval, nextInterval);
			}
			catch (Exception ex)
			{
				logger.Warn($"Can not get past orders from Iiko web service. {ex}");
				// A failure returns 0 without caching, so the next view build asks the service
				// again.
				return res;
			}
			pastOrdersMap[key] = res;
			return res;
		}

		string CreatePercentageString(int? percentage)
		{
			// A missing or zero deviation shows no text. Positive values get a plus sign and
			// negative values keep their own minus, for example 12 gives +12% and -5 gives -5%.
			if (!percentage.HasValue)
			{
				return string.Empty;
			}

			if (percentage == 0)
			{
				return string.Empty;
			}

			var plus = "+";

			if (percentage < 0)
			{
				plus = string.Empty;
			}

			return $"{plus}{percentage}%";
		}

		TimeIntervalCell GetCurrentIntervalVisitors(DateTime currentInterval, decimal fader)
		{
			var intervalString = currentInterval.ToIntervalString();
			var endInterval = currentInterval.AddMinutes(Constants.PeriodIntervalInMinutes);
			var cell = new TimeIntervalCell
			{
				Interval = $"{intervalString} - {endInterval.ToIntervalString()}"
			};

			if (guestsPlanMap.ContainsKey(intervalString))
			{
				var plannedNumber = guestsPlanMap[intervalString];

				cell.PlannedNumber = plannedNumber;

				// At the default fader, the actual count equals the plan and the percentage is
				// stored as 100. Otherwise the count is the plan scaled by the fader and the
				// percentage is the deviation: a plan of 40 at fader 1.1 gives 44 and 10.
				if (fader != friesConfig.DefaultFader)
				{
					cell.ActualNumber = (int)Math.Round(plannedNumber * fader, MidpointRounding.AwayFromZero);
					cell.ActualNumberPercentage = GetActualNumberPercentage(cell.PlannedNumber, cell.ActualNumber) ?? 0;
				}
				else
				{
					cell.ActualNumber = plannedNumber;
					cell.ActualNumberPercentage = 100;
				}
			}

			cell.BgColor = BackgroundColors.WhiteColor;
			cell.TextColor = BackgroundColors.BlackColor;

			return cell;
		}

		Interval GetCurrentInterval(DateTime currentInterval)
		{
			// An interval whose end is earlier than its start has a day added to its end. For
			// 22:00 to 02:00, a time of 23:30 matches.
			var result = intervalList.FirstOrDefault(interval =>
			{
				var startTime = TimeSpan.Parse(interval.StartTime);
				var endTime = TimeSpan.Parse(interval.EndTime);

				if (startTime > endTime)
				{
					// Если время закрытия в следующих сутках
					endTime = endTime + TimeSpan.FromDays(1);
				}

				var hour = currentInterval.Hour;
				var minute = currentInterval.Minute;

				var now = TimeSpan.FromHours(hour) + TimeSpan.FromMinutes(minute);

				return now >= startTime && now < endTime;
			});

			// With no match, the highest-index interval is used; an empty list makes Last throw.
			if (result == null)
			{
				result = intervalList.OrderBy(interval => interval.Index).Last();
			}

			return result;
		}

		int? GetActualNumberPercentage(int plannedNumber, int actualNumber)
		{
			// A zero plan has no percentage, and callers treat null separately. Otherwise the
			// deviation is rounded away from zero: a plan of 40 with 30 actual gives -25.
			if (plannedNumber == 0) return null;

			return (int)decimal.Round((actualNumber - plannedNumber) / (decimal)plannedNumber * 100, MidpointRounding.AwayFromZero);
		}

		string GetPrevIntervalBackgroundColor(int? percent, bool factMoreThanPlan, int percentageThreshold)
		{
			// Without a percentage, any actual count above a zero plan turns yellow. With a
			// threshold of 20, +25 is yellow, -25 is red, and anything from -20 to 20 is green.
			if (!percent.HasValue)
			{
				return factMoreThanPlan ? BackgroundColors.YellowColor : BackgroundColors.GreenColor;
			}
			if (percent > percentageThreshold)
			{
				return BackgroundColors.YellowColor;
			}
			if (percent < -percentageThreshold)
			{
				return BackgroundColors.RedColor;
			}

			return BackgroundColors.GreenColor;
		}

		public bool SetNextServicePlan(DateTime currentTime)
		{
			// Switching is refused while the data is reported as unavailable or as an HTTP error.
			if (this.IikoWebUnavailable || this.IsIikoWebReturnedHttpUnsuccessfulCode)
			{
				return false;
			}
			var currentInterval = CurrentServiceInterval?.Index ?? GetCurrentInterval(currentTime).Index;
			var nextIndex = currentInterval + 1;

			logger.Info("Changed current service plan " + CurrentServiceInterval?.Name);

			// After the last index, the choice wraps to index 0. If no interval has index 0, Find
			// gives null and the clock-based interval applies again.
			if (intervalList.Any(interval => interval.Index == nextIndex))
			{
				CurrentServiceInterval = intervalList.Find(interval => interval.Index == nextIndex);
			}
			else
			{
				CurrentServiceInterval = intervalList.Find(interval => interval.Index == 0);
			}

			logger.Info("Set next service plan " + CurrentServiceInterval?.Name);

			return true;
		}

		public bool SetServicePlan(int index)
		{
			// An unknown index leaves the current choice unchanged and returns false.
			var plan = intervalList.Find(interval => interval.Index == index);
			if (plan != null)
			{
				CurrentServiceInterval = plan;
				logger.Info("Changed current service plan " + CurrentServiceInterval?.Name);
			}
			else
			{
				logger.Info($"Not found service plan with index {index}");
				return false;
			}

			return true;
		}

		public bool IcreaseVisitors()
		{
			// This method temporarily locked because it changes a Fader and this property is used
			// in the UpdateIikoSalesPlanThread
			lock (this.syncRoot)
			{
				// The bound is checked before the step is added.
				if (this.CurrentFader < friesConfig.MaxFader)
				{
					this.CurrentFader += friesConfig.FaderStep;
					return true;
				}
				return false;
			}
		}

		public bool DecreaseVisitors()
		{
			// This method temporarily locked because it changes a Fader and this property is used
			// in the UpdateIikoSalesPlanThread
			lock (this.syncRoot)
			{
				if (this.CurrentFader > friesConfig.MinFader)
				{
					this.CurrentFader -= friesConfig.FaderStep;
					return true;
				}
				return false;
			}
		}

		public bool SetFader(decimal fader)
		{
			// This method temporarily locked because it changes a Fader and this property is used
			// in the UpdateIikoSalesPlanThread
			// And this method is called in WorkThread
			if (fader >= friesConfig.MinFader && fader <= friesConfig.MaxFader)
			{
				lock (this.syncRoot)
				{
					this.CurrentFader = fader;
				}
			}
			return true;
		}

		bool IsNextIikoServicePlan(DateTime interval)
		{
			if (CurrentServiceInterval == null)
			{
				return false;
			}

			// True only when an interval has been chosen and it differs from the one the clock
			// points to.
			return GetCurrentInterval(interval).Index != CurrentServiceInterval.Index;
		}

		bool IsSwitchManual(DateTime interval, IikoWebModels.IikoServicePlan currentServicePlan)
		{
			if (IsNextIikoServicePlan(interval))
			{
				// lastAutomaticUpdateTime is the start of the last auto-switched interval. While
				// that start is still ahead, a differing choice always counts as manual. Otherwise
				// it counts only within ManualTime seconds before the chosen interval's next
				// start.
				if (this.lastAutomaticUpdateTime < interval)
				{
					var result = GetFirstNextPeriodInterval(interval, currentServicePlan);
					return interval >= (result - TimeSpan.FromSeconds(friesConfig.SwitchMenu.ManualTime));
				}
				return true;
			}
			return false;
		}

		private DateTime GetFirstNextPeriodInterval(DateTime interval, IikoServicePlan currentServicePlan)
		{
			var currentInterval = intervalList.FirstOrDefault(item => item.Index == currentServicePlan.IntervalIndex);
			// Uses today's date rather than the passed time's date. A start already passed moves
			// to tomorrow, so at 11:05 a start of 11:00 gives tomorrow at 11:00.
			var result = DateTime.Today.Add(TimeSpan.Parse(currentInterval.StartTime));

			if (interval > result)
			{
				result = result.AddDays(1);
			}

			return result;
		}

		void AutomaticIntervalSwitching(DateTime currentDateTime)
		{
			foreach (var interval in this.intervalList)
			{
				// With a five-minute window, an 11:00 start is chosen between 10:55 and 11:00.
				// Recording the start means each start switches only once, so a manual choice made
				// inside the window is kept; tomorrow's start is later and qualifies again.
				var startTime = DateTime.Today.Add(TimeSpan.Parse(interval.StartTime));
				var switchTime = startTime - this.automaticTime;

				if (startTime > lastAutomaticUpdateTime && currentDateTime >= switchTime && currentDateTime < startTime)
				{
					CurrentServiceInterval = interval;
					this.lastAutomaticUpdateTime = startTime;

					logger.Info("[FriesCalculatedService|AutomaticIntervalSwitching] Service plan automatically changed to " + CurrentServiceInterval?.Name + ".");
					return;
				}
			}
		}

		void ResetFader(DateTime current)
		{
			// Matches when the hour is equal and the minutes are within one, so every view built
			// in that window resets the fader again, overriding manual changes made then.
			var time = current.TimeOfDay;
			if (time.Hours == this.FaderResetTime.Hours)
			{
				if (Math.Abs(time.Minutes - this.FaderResetTime.Minutes) <= 1)
				{
					this.CurrentFader = friesConfig.DefaultFader;
				}
			}
		}

		/// <summary>
		/// Writes the message and the serialized object as one info log entry.
		/// </summary>
		void SerializeWithLog<T>(T toJsonConvert, string beginMessage) where T : class
		{
			logger.Info(beginMessage + ": " + SerializeHelper.SerializeWithNewLine(toJsonConvert));
		}

		void UpdateServicePlanInCache(IikoSalesPlan salesPlan)
		{
			// From the last serving period onward, stored data is deleted instead of saved.
			if (IsLastServingInterval())
			{
				this.repo.DeleteAll();

				return;
			}

			this.repo.StoreSalesPlan(this.salesPlan);
		}

		bool IsLastServingInterval()
		{
			var lastInterval = this.intervalList.LastOrDefault();

			// The end time parses as today. If closing is before opening and the opening time has
			// passed, closing moves to tomorrow. The answer is true from one period before
			// closing, which also holds in the morning before opening.
			if (lastInterval != null && DateTime.TryParse(lastInterval.EndTime, out var closeTime))
			{
				var openTime = DateTime.Today.Add(TimeSpan.Parse(this.intervalList.First().StartTime));
				if (closeTime < openTime && DateTime.Now >= openTime)
				{
					closeTime = closeTime.AddDays(1); // закрытие после полуночи
				}

				var lastIntervalStartTime = closeTime.Subtract(TimeSpan.FromMinutes(Constants.PeriodIntervalInMinutes));

				if (DateTime.Now >= lastIntervalStartTime)
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Guards plan updates and fader changes; BuildView and the readers it calls do not take
		/// it.
		/// </summary>
		readonly object syncRoot = new object();
		readonly IFriesLogger logger;
		readonly FriesPluginConfig friesConfig;
		readonly IiikoWebDataService webDataService;
		readonly IErrorParser errorParser;
		IikoSalesPlan salesPlan;
		List<Interval> intervalList;

		/// <summary>
		/// Planned guest counts keyed by period start text, rebuilt by UpdateData.
		/// </summary>
		Dictionary<string, int> guestsPlanMap = new Dictionary<string, int>();
		Dictionary<string, int> pastOrdersMap = new Dictionary<string, int>();

		/// <summary>
		/// MinValue lets the first switch window of the day qualify in AutomaticIntervalSwitching.
		/// </summary>
		DateTime lastAutomaticUpdateTime = DateTime.MinValue;

		readonly StorageService repo;

		readonly IComponentChecker<IComponentDefinitionState> pluginChecker;
		readonly IEventViewerHelper eventViewerHelper;
		/// <summary>
		/// Holds the text from the last HTTP error, which GetWarningMessage returns while the HTTP
		/// error flag is set.
		/// </summary>
		string iikoWebHttpUnsuccessfulCodeMessage = string.Empty;
		readonly TimeSpan automaticTime;
		/// <summary>
		/// Set while a closed spell's detailed log has been written, and cleared once open again.
		/// </summary>
		bool isLoggedNonWorkingServicePlan;
		#endregion
	}
}
