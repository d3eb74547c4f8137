/*
 * Runs queued states one at a time as children. StartWork invokes the registered work actions,
 * which can queue states through ChangeToState, and then adds the first queued state as a child.
 * Each time a queued child is removed it leaves the queue and the next one is added, until the
 * queue empties and work ends. workActive refuses a second start while a run is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core;

public class StateQueueManager : State
{
	
	protected bool workActive = false;
	private Action<StateQueueManager> m_workActions;

	public void ForEachActiveChild(Action<StateQueueManager> value)
	{
		// Handlers stay subscribed across runs and are invoked on every StartWork until they are
		// removed with RemoveWorkAction.
		m_workActions += value;
	}

	public void RemoveWorkAction(Action<StateQueueManager> value)
	{
		m_workActions -= value;
	}

	protected List<State> queuedStates = new List<State>();

	public bool HasContent
	{
		get { return (queuedStates != null) && (queuedStates.Count > 0); }
	}
	
	public bool IsWorking
	{
		get{ return workActive; }
	}
	
	
	public override void OnChildRemoved(ControlNode finished)
	{
		State state = finished as State;
		if (state != null)
		{
			// Only queued children advance the queue; any other removed child just passes on to
			// the base handler.
			if (queuedStates.Contains(state))
			{
				queuedStates.Remove(state as State);
				
				if (queuedStates.Count == 0)
				{
					OnFinishedWork();
				}
				else
				{
					State next = queuedStates.First();
					Globals.LogCategoryTrace(LogCat.ECONOMY, "StateQueueManager adding next from queue: " + next);
					AddChild(next as ControlNode);
				}
			}
		}
		base.OnChildRemoved(finished);
	}
	
	public void ChangeToState(State state)
	{
		// Queuing starts nothing by itself, so a state added while idle waits for the next
		// StartWork.
		if (queuedStates.Contains(state))
		{
			Globals.LogCategoryTrace(LogCat.ECONOMY, "StateQueueManager already containing state " + state);
			Globals.NoOp();
		}
		else if(state.IsActive())
		{
			Globals.LogCategoryTrace(LogCat.ECONOMY, "can't add state " + state + " to QueueManager because this state is already active");
			Globals.NoOp();
		}
		else
		{
			Globals.LogCategoryTrace(LogCat.ECONOMY, "StateQueueManager queuing state: " + state);
			queuedStates.Add(state as State);
		}	}
		
		public void StartWork()
		{
			Globals.LogCategoryTrace(LogCat.ECONOMY, "Start work");
			// With no work actions, StartWork returns before the active check, even if states are
			// queued.
			if (m_workActions == null)
			{
				Globals.LogCategoryTrace(LogCat.ECONOMY, "Nothing todo");
				return;
			}
			
			Globals.LogCategoryTrace(LogCat.ECONOMY, "WorkActions: " + m_workActions.Method.Name);
			if(!IsActive())
			{
				Globals.WarnMessage("queue manager not enabled");
				return;
			}
			
			if (workActive)
			{
				Globals.LogCategoryTrace(LogCat.ECONOMY, "StateQueueManager can not start working because work already active");
			}
			else
			{
				Globals.LogCategoryTrace(LogCat.ECONOMY, "StateQueueManager starting work");
				workActive = true;
				// The actions run before the queue is read, so states they queue are started in
				// this same run.
				m_workActions.Invoke(this);
				if (queuedStates.Count > 0)
				{
					State first = queuedStates.First();
					Globals.LogCategoryTrace(LogCat.ECONOMY, "StateQueueManager adding next state from queue: " + first);
					AddChild(first as ControlNode);
				}
				else
				{
					OnFinishedWork();
				}
			}
		}
		
		private void OnFinishedWork()
		{
			Globals.LogCategoryTrace(LogCat.ECONOMY, "StateQueueManager working finished");
			workActive = false;
		}
	}
