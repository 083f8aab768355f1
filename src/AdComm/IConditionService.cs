/*
 * Contract for evaluating ConditionModel instances. WireData takes the game model, the external
 * data and a map of active experiments keyed by string. Conditions can then be checked once as a
 * Boolean, or watched as observables that emit Unit or Single progress values. Each form comes for
 * one condition or for an array of them.
 */
namespace AdComm 
{
  using System;
  using System.Collections.Generic;
  using Adic;
  using UniRx;
  
  public interface IConditionService {
    void WireData(GameModel model, DataService.ExternalDataModel externalData, IDictionary<string, ExperimentModel> activeExperimentsMap);
    IObservable<Unit> MonitorCondition(ConditionModel condition);
    IObservable<Unit> MonitorConditions(ConditionModel[] conditions);
    IObservable<Unit> MonitorConditionsSimultaneous(ConditionModel[] conditions);
    IObservable<Single> MonitorConditionProgress(ConditionModel condition);
    IObservable<Single> MonitorConditionsProgress(ConditionModel[] conditions);
    Boolean CheckCondition(ConditionModel condition);
    Boolean CheckConditions(ConditionModel[] conditions);
  }
}
