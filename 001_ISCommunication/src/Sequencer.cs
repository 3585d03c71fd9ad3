/*
 * Runs a sequence of tag writes and waits, described as a graph of nodes keyed by Guid. A sequence
 * is either loaded from an XML file or built from a recorded ActionLogVariables list, and both
 * produce the same three lists: actions (tag writes), transitions (timed or condition waits) and
 * connections (directed edges between node IDs). Start walks the graph on a thread-pool thread,
 * one step at a time from the start ID along the connections. Each step writes tag values and
 * blocks on transitions. The walk ends when no further node is reached or Stop is called, and then
 * Finished is raised. Depending on the constructor, tags are looked up in one CommunicationBase by
 * ID or across a CommunicationManager by name.
 */
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace IS.Communication
{
    public class Sequencer : Base
    {
        /// <summary>
        /// Cleared by Stop and read by the worker loop on a thread-pool thread; it is volatile so
        /// the loop sees the change without locking. It is checked at the start of each step and on
        /// each pass of a condition wait.
        /// </summary>
        private volatile bool _continueSequencing;
        /// <summary>
        /// Set by Pause and cleared by Resume from the caller's thread. While it is true, the
        /// worker re-checks every 500 ms instead of advancing.
        /// </summary>
        private volatile bool _pauseSequencer;

        /// <summary>
        /// Only one of these two is set, by whichever constructor is used, and load validation and
        /// run-time lookup branch on which one is non-null. A single communication matches tags by
        /// ID; the manager matches by tag name across all its communications.
        /// </summary>
        private CommunicationBase _Communication;
        private CommunicationManager _CommunicationManager;
        /// <summary>
        /// Node whose outgoing connections give the first step; the node itself is never executed.
        /// It stays null when the XML has no ActionStart element, and Start then ends at once.
        /// </summary>
        private Guid? StartActionID;
        /// <summary>
        /// Edges of the graph: a node runs when it is the To of a connection whose From was reached
        /// in the previous step.
        /// </summary>
        private List<Connection> _Connections;
        private List<Action> _Actions;
        private List<Transition> _Transitions;

        public event EventHandler Finished;
        /// <summary>
        /// Raised on the worker thread once the run ends, whether it reached the end, was stopped,
        /// or had no start node.
        /// </summary>
        private void OnFinished()
        {
            if (Finished != null)
                Finished.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The communication is stored before Load because Load checks every action's tag ID
        /// against its variables.
        /// </summary>
        public Sequencer(CommunicationBase communication, string path)
        {
            _Communication = communication;
            Load(path);
        }
        /// <summary>
        /// Builds a linear replay of a recorded log instead of reading a file.
        /// </summary>
        public Sequencer(CommunicationBase communication, ActionLogVariables variables)
        {
            _Communication = communication;
            Load(variables);
        }
        /// <summary>
        /// Action tags are checked by name against every communication the manager yields.
        /// </summary>
        public Sequencer(CommunicationManager communicationManager, string path)
        {
            _CommunicationManager = communicationManager;
            Load(path);
        }
        /// <summary>
        /// Reads the children of the Controls element into the three lists, then checks that every
        /// action tag exists. Top-level elements with other names are ignored, and any unknown
        /// element inside Controls throws NotImplementedException. Malformed Guid or number text
        /// throws from its Parse call. Numbers use the invariant culture, so the decimal separator
        /// is always '.'.
        /// </summary>
        private void Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new ArgumentException("Sequence file not found.");

            // The lists are recreated so each load starts from empty collections.
            _Connections = new List<Connection>();
            _Actions = new List<Action>();
            _Transitions = new List<Transition>();

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            foreach (XmlNode n in xmlDoc.DocumentElement.ChildNodes)
            {
                if (string.Equals(n.Name, "Controls", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (XmlNode m in n.ChildNodes)
                    {
                        switch (m.Name)
                        {
                            case "ActionStart":
                                XmlNode start = m.Attributes.GetNamedItem("ID");
                                if (start != null)
                                    StartActionID = Guid.Parse(start.Value);
                                break;
                            case "Connection":
                                // The connection is added before its attributes are read, so a
                                // missing SourceID or SinkID leaves Guid.Empty on that end.
                                Connection connection = new Connection();
                                _Connections.Add(connection);
                                XmlNode from = m.Attributes.GetNamedItem("SourceID");
                                if (from != null)
                                    connection.From = Guid.Parse(from.Value);
                                XmlNode to = m.Attributes.GetNamedItem("SinkID");
                                if (to != null)
                                    connection.To = Guid.Parse(to.Value);
                                break;
                            case "Transition":
                                Transition transition = null;
                                Guid ID = Guid.Empty;
                                XmlNode tid = m.Attributes.GetNamedItem("ID");
                                if (tid != null)
                                    ID = Guid.Parse(tid.Value);
                                // The type and its settings live on the first child element, which
                                // must exist. Type 0 builds a timed wait and type 5 a tag
                                // condition. Any other type creates nothing, so a connection to
                                // this ID reaches no node and that branch ends there.
                                XmlNode types = m.ChildNodes[0];
                                int type = -1;
                                XmlNode t = types.Attributes.GetNamedItem("Type");
                                if (t != null && !string.IsNullOrEmpty(t.Value))
                                    type = int.Parse(t.Value);

                                if (type == 0)  //Time
                                {
                                    transition = new TransitionTime() { ID = ID };
                                    _Transitions.Add(transition);
                                    XmlNode waitTime = types.Attributes.GetNamedItem("WaitTime");
                                    // WaitTime is in seconds: '2.5' becomes a 2500 ms sleep at run
                                    // time.
                                    if (waitTime != null && !string.IsNullOrEmpty(waitTime.Value))
                                        (transition as TransitionTime).WaitTime = double.Parse(waitTime.Value, CultureInfo.InvariantCulture);
                                }
                                else if (type == 5) //TagValue
                                {
                                    transition = new TransitionCondition() { ID = ID };
                                    _Transitions.Add(transition);
                                    foreach (XmlNode tran in types.ChildNodes)
                                    {
                                        // Each child element is one tag comparison, and the list
                                        // order is the order in which the comparisons are combined
                                        // at run time.
                                        ITransition tagTransition = new ITransition();
                                        (transition as TransitionCondition).Transitions.Add(tagTransition);
                                        XmlNode tagid = tran.Attributes.GetNamedItem("Tag");
                                        if (tagid != null)
                                            tagTransition.TagID = new Guid(tagid.Value);

                                        XmlNode value = tran.Attributes.GetNamedItem("TagValue");
                                        if (value != null && !string.IsNullOrEmpty(value.Value))
                                            tagTransition.TagValue = double.Parse(value.Value, CultureInfo.InvariantCulture);

                                        XmlNode tagvalue = tran.Attributes.GetNamedItem("TagName");
                                        if (tagvalue != null && !string.IsNullOrEmpty(tagvalue.Value))
                                            tagTransition.TagName = tagvalue.Value;

                                        // LogicCondition 0 joins this check with AND and 5 joins
                                        // it with OR. Condition 0, 5, 10 and 15 mean >=, >, <= and
                                        // < against TagValue.
                                        XmlNode logicCondition = tran.Attributes.GetNamedItem("LogicCondition");
                                        if (logicCondition != null && !string.IsNullOrEmpty(logicCondition.Value))
                                            tagTransition.LogicCondition = int.Parse(logicCondition.Value);

                                        XmlNode condition = tran.Attributes.GetNamedItem("Condition");
                                        if (condition != null && !string.IsNullOrEmpty(condition.Value))
                                            tagTransition.Condition = int.Parse(condition.Value);
                                    }
                                }
                                break;
                            case "Action":
                                Action action = new Action();
                                _Actions.Add(action);

                                XmlNode id = m.Attributes.GetNamedItem("ID");
                                if (id != null)
                                    action.ID = Guid.Parse(id.Value);
                                // Each child of the first child element is one tag write. An item
                                // without a TagValue is kept but skipped when the sequence runs.
                                foreach (XmlNode am in m.ChildNodes[0].ChildNodes)
                                {
                                    IAction actionItem = new IAction();
                                    action.Actions.Add(actionItem);

                                    XmlNode tagid = am.Attributes.GetNamedItem("Tag");
                                    if (tagid != null)
                                        actionItem.TagID = new Guid(tagid.Value);

                                    XmlNode value = am.Attributes.GetNamedItem("TagValue");
                                    if (value != null && !string.IsNullOrEmpty(value.Value))
                                        actionItem.TagValue = double.Parse(value.Value, CultureInfo.InvariantCulture);

                                    XmlNode tagvalue = am.Attributes.GetNamedItem("TagName");
                                    if (tagvalue != null && !string.IsNullOrEmpty(tagvalue.Value))
                                        actionItem.TagName = tagvalue.Value;
                                }
                                break;
                            default:
                                throw new NotImplementedException();
                        }
                    }
                }
            }

            // Only actions are checked here; transition tags are not looked up until their
            // condition is evaluated.
            if (_Communication != null)
            {
                foreach (Action action in _Actions)
                {
                    foreach (IAction actionItem in action.Actions)
                    {
                        if (!_Communication.Variables.Any(v => v.ID == actionItem.TagID))
                            throw new Exception("Tags do not match in sequence");
                    }
                }
            }
            else if (_CommunicationManager != null)
            {
                // An action tag passes if any non-null communication has a variable with exactly
                // that name. This comparison is case-sensitive, whereas the run-time lookup
                // ignores case.
                bool found = false;
                foreach (Action action in _Actions)
                {
                    foreach (IAction actionItem in action.Actions)
                    {
                        found = false;
                        foreach (CommunicationBase comm in _CommunicationManager)
                        {
                            if (comm != null)
                            {
                                if (comm.Variables.Any(v => v.Name == actionItem.TagName))
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }

                        if (!found)
                        {
                            throw new Exception("Tags do not match in sequence");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns each recorded variable into a timed wait followed by a single tag write, chained
        /// in log order from a fresh start ID. Time values are divided by 1000 to give seconds, and
        /// each wait is measured from the previous entry. For recorded times 0, 1500 and 4000, the
        /// waits are 0, 1.5 and 2.5 s. An empty log yields no nodes, and Start then finishes after
        /// its first step.
        /// </summary>
        private void Load(ActionLogVariables variables)
        {
            _Connections = new List<Connection>();
            _Actions = new List<Action>();
            _Transitions = new List<Transition>();
            // The start ID belongs to no action, so the walk begins by following its single
            // connection to the first timed wait.
            StartActionID = Guid.NewGuid();
            double previousTime = 0;
            Guid previousID = StartActionID.Value;
            foreach (ActionLogVariable variable in variables)
            {
                TransitionTime transitionTime = new TransitionTime() { ID = Guid.NewGuid(), WaitTime = (variable.Time - previousTime) / 1000.0 };
                _Transitions.Add(transitionTime);
                previousTime = variable.Time;
                Connection connectionBetween = new Connection() { From = previousID, To = transitionTime.ID };
                _Connections.Add(connectionBetween);
                // previousID moves to each newly added node so the next connection starts from it,
                // giving start → wait → write → wait → write.
                previousID = transitionTime.ID;
                Action action = new Action() { ID = Guid.NewGuid() };
                _Actions.Add(action);
                IAction actionItem = new IAction() { TagID = variable.VariableID, TagValue = variable.Value };
                action.Actions.Add(actionItem);
                connectionBetween = new Connection() { From = previousID, To = action.ID };
                _Connections.Add(connectionBetween);
                previousID = action.ID;
            }

            // Only the constructor that supplies a communication calls this method, so tags are
            // matched by ID here.
            foreach (Action action in _Actions)
            {
                foreach (IAction actionItem in action.Actions)
                {
                    if (!_Communication.Variables.Any(v => v.ID == actionItem.TagID))
                        throw new Exception("Tags do not match in sequence");
                }
            }
        }

        /// <summary>
        /// Returns at once; the run happens on a thread-pool thread and its end is reported through
        /// Finished.
        /// </summary>
        public void Start()
        {
            ThreadPool.QueueUserWorkItem(Start);
        }
        /// <summary>
        /// Each pass of the loop is one step. It collects the distinct targets of connections
        /// leaving the nodes reached in the last step, runs the actions among them, then waits on
        /// the transitions among them. Every matched node becomes a source for the next step. IDs
        /// that match neither list are dropped, so a branch ends there. The loop ends when a step
        /// finds no targets or when Stop clears the flag.
        /// </summary>
        private void Start(object status)
        {
            if (StartActionID == null || !StartActionID.HasValue)
            {
                Logs.CurrentLog.AddNew("Start Action does not exist", LogType.Event);
                OnFinished();
                return;
            }

            Logs.CurrentLog.AddNew("Sequence has started.", LogType.Verbose);

            // Seeded with the start node, so the first step runs its successors, not the start
            // node itself.
            List<Guid> currActions = new List<Guid>() { StartActionID.Value };
            _continueSequencing = true;
            while (_continueSequencing)
            {
                //Pause the sequencer
                if (_pauseSequencer)
                {
                    // Pausing takes effect only between steps; a transition that is already
                    // waiting keeps waiting.
                    Thread.Sleep(500);
                    continue;
                }

                //Find children so that we identify those that we need to execute
                List<Guid> children = new List<Guid>();
                foreach (var connection in _Connections)
                {
                    // Duplicates are skipped, so a node reached by two edges in one step runs only
                    // once.
                    if (currActions.Contains(connection.From) && !children.Contains(connection.To))
                        children.Add(connection.To);
                }
                // Cleared before processing so that it ends up holding only the nodes matched in
                // this step.
                currActions.Clear();

                //Process the found actions
                foreach (Guid childID in children)
                {
                    Action action = _Actions.FirstOrDefault(a => a.ID == childID);
                    if (action != null)
                    {
                        // A matched action becomes a source for the next step even if none of its
                        // writes apply.
                        currActions.Add(childID);

                        foreach (IAction actionItem in action.Actions)
                        {
                            // Writes go to Value_ToSave, and items without a value are skipped.
                            if (actionItem.TagValue != null)
                            {
                                if (_Communication != null)
                                {
                                    Variable variable = _Communication.Variables.FirstOrDefault(t => t.ID == actionItem.TagID);
                                    if (variable != null)
                                    {
                                        Logs.CurrentLog.AddNew(string.Format("Tag '{0}' set to '{1}' by sequencer", variable.Name, actionItem.TagValue.Value), LogType.Event);
                                        variable.Value_ToSave = actionItem.TagValue.Value;
                                    }
                                }
                                else if (_CommunicationManager != null)
                                {
                                    // The loop does not stop at the first match. Every
                                    // communication with a variable of this name, compared
                                    // ignoring case, receives the value.
                                    foreach (CommunicationBase comm in _CommunicationManager)
                                    {
                                        if (comm != null)
                                        {
                                            Variable variable = comm.Variables.FirstOrDefault(t => t.Name.Equals(actionItem.TagName, StringComparison.InvariantCultureIgnoreCase));
                                            if (variable != null)
                                            {
                                                Logs.CurrentLog.AddNew(string.Format("Tag '{0}' in {2} set to '{1}' by sequencer", variable.Name, actionItem.TagValue.Value, comm.Name), LogType.Event);
                                                variable.Value_ToSave = actionItem.TagValue.Value;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //Find in Transitions
                foreach (Guid childID in children)
                {
                    // Transitions run after all actions of the step, one after another. Two
                    // parallel waits of 1 s and 2 s therefore add up to 3 s.
                    Transition transition = _Transitions.FirstOrDefault(t => t.ID == childID);
                    if (transition != null)
                    {
                        currActions.Add(childID);

                        if (transition is TransitionTime)
                        {
                            TransitionTime t = transition as TransitionTime;
                            // WaitTime in seconds times 1000 is truncated to whole milliseconds,
                            // so 0.0015 s becomes 1 ms. Stop and Pause do not cut this sleep
                            // short.
                            if (t.WaitTime != null)
                                Thread.Sleep((int)(t.WaitTime.Value * 1000));
                        }
                        else if (transition is TransitionCondition)
                        {
                            TransitionCondition t = transition as TransitionCondition;
                            // Each unmet check doubles the delay up to 2000 ms: 250, 500, 1000,
                            // 2000 ms, then 2000 ms each time.
                            int sleepTime = 250;
                            // Polls until the combined condition is true or Stop clears the flag.
                            // After a stop, the remaining transitions of this step are still
                            // visited and the outer loop then exits.
                            while (_continueSequencing)
                            {
                                // Starts as null. The first check with a known logic code sets it
                                // directly, and later checks are combined left to right. Example:
                                // checks A (AND), B (OR), C (AND) give (A || B) && C, because the
                                // first check's code is not used.
                                bool? condition = null;
                                foreach (ITransition tt in t.Transitions)
                                {
                                    if (_Communication != null)
                                    {
                                        Variable variable = _Communication.Variables.FirstOrDefault(v => v.ID == tt.TagID);
                                        if (variable != null)
                                        {
                                            // An unknown Condition code leaves temp false, and a
                                            // null TagValue makes every comparison false.
                                            bool temp = false;
                                            if (tt.Condition == 0)
                                                temp = Injection.ConvertTo<double>(variable.Value) >= tt.TagValue;
                                            else if (tt.Condition == 5)
                                                temp = Injection.ConvertTo<double>(variable.Value) > tt.TagValue;
                                            else if (tt.Condition == 10)
                                                temp = Injection.ConvertTo<double>(variable.Value) <= tt.TagValue;
                                            else if (tt.Condition == 15)
                                                temp = Injection.ConvertTo<double>(variable.Value) < tt.TagValue;

                                            // A check whose LogicCondition is neither 0 nor 5 is
                                            // evaluated but does not change the result. A tag that
                                            // is not found also leaves the result unchanged.
                                            if (tt.LogicCondition == 0)
                                            {
                                                if (condition == null)
                                                    condition = temp;
                                                else
                                                    condition = condition.Value && temp;
                                            }
                                            else if (tt.LogicCondition == 5)
                                            {
                                                if (condition == null)
                                                    condition = temp;
                                                else
                                                    condition = condition.Value || temp;
                                            }
                                        }
                                    }
                                    else if (_CommunicationManager != null)
                                    {
                                        // Each communication with a matching variable adds its own
                                        // comparison, so a name present in two communications is
                                        // combined twice with the same logic code.
                                        foreach (CommunicationBase comm in _CommunicationManager)
                                        {
                                            if (comm != null)
                                            {
                                                Variable variable = comm.Variables.FirstOrDefault(v => v.Name.Equals(tt.TagName, StringComparison.InvariantCultureIgnoreCase));
                                                if (variable != null)
                                                {
                                                    bool temp = false;
                                                    if (tt.Condition == 0)
                                                        temp = Injection.ConvertTo<double>(variable.Value) >= tt.TagValue;
                                                    else if (tt.Condition == 5)
                                                        temp = Injection.ConvertTo<double>(variable.Value) > tt.TagValue;
                                                    else if (tt.Condition == 10)
                                                        temp = Injection.ConvertTo<double>(variable.Value) <= tt.TagValue;
                                                    else if (tt.Condition == 15)
                                                        temp = Injection.ConvertTo<double>(variable.Value) < tt.TagValue;

                                                    if (tt.LogicCondition == 0)
                                                    {
                                                        if (condition == null)
                                                            condition = temp;
                                                        else
                                                            condition = condition.Value && temp;
                                                    }
                                                    else if (tt.LogicCondition == 5)
                                                    {
                                                        if (condition == null)
                                                            condition = temp;
                                                        else
                                                            condition = condition.Value || temp;
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }

                                // A null result, meaning no check was applied, counts as not met
                                // and the wait continues.
                                if (condition != null && condition.Value)
                                    break;
                                else
                                {
                                    // A log entry is written on every unmet check, and the delay
                                    // doubles from 250 ms until it reaches 2000 ms.
                                    Logs.CurrentLog.AddNew("Transition condition not met. Please wait...", LogType.Event);
                                    Thread.Sleep(sleepTime);
                                    if (sleepTime < 2000)
                                        sleepTime *= 2;
                                }
                            }
                        }
                    }
                }

                // Reached when the nodes of the previous step have no outgoing connections,
                // including when none of the previous targets matched a node. A stop exits the
                // loop without this log line.
                if (children.Count == 0)
                {
                    Logs.CurrentLog.AddNew("Sequence has finished.", LogType.Verbose);
                    break;
                }
            }

            // Raised whether the walk ended normally or was stopped.
            OnFinished();
        }
        /// <summary>
        /// The worker sees this at its next step boundary, not during a wait.
        /// </summary>
        public void Pause()
        {
            Logs.CurrentLog.AddNew("Sequence paused.", LogType.Verbose);
            _pauseSequencer = true;
        }
        /// <summary>
        /// The paused worker notices this within about 500 ms.
        /// </summary>
        public void Resume()
        {
            Logs.CurrentLog.AddNew("Sequence resumed.", LogType.Verbose);
            _pauseSequencer = false;
        }
        /// <summary>
        /// A timed wait already sleeping finishes before the loop sees the flag; a condition wait
        /// sees it on its next pass.
        /// </summary>
        public void Stop()
        {
            Logs.CurrentLog.AddNew("Sequence stopped.", LogType.Verbose);
            _continueSequencing = false;
        }
        /// <summary>
        /// Stop is called so the worker loop exits at its next flag check, and then the
        /// communication references are cleared.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Stop();

            _Communication = null;
            _CommunicationManager = null;
        }

        /// <summary>
        /// One graph node that writes its list of tag values when it is reached.
        /// </summary>
        private class Action
        {
            public Action()
            {
                Actions = new List<IAction>();
            }
            public Guid ID { get; set; }
            public IList<IAction> Actions { get; set; }
        }
        /// <summary>
        /// A single tag write. TagID is used with a single communication and TagName with a
        /// manager; a null TagValue means nothing is written.
        /// </summary>
        private class IAction
        {
            public Guid TagID { get; set; }
            public double? TagValue { get; set; }
            public string TagName { get; set; }
        }
        /// <summary>
        /// Base for wait nodes; only the two subclasses below are created.
        /// </summary>
        private class Transition
        {
            public Transition() { }
            public Guid ID { get; set; }
        }
        /// <summary>
        /// Waits WaitTime seconds; null means the step does not sleep.
        /// </summary>
        private class TransitionTime : Transition
        {
            public TransitionTime() { }
            public double? WaitTime { get; set; }
        }
        /// <summary>
        /// Waits until the combined tag checks in Transitions evaluate to true.
        /// </summary>
        private class TransitionCondition : Transition
        {
            public TransitionCondition()
            {
                Transitions = new List<ITransition>();
            }
            public IList<ITransition> Transitions { get; set; }
        }
        /// <summary>
        /// One comparison of a tag against TagValue. Condition chooses the operator and
        /// LogicCondition how it joins the previous result, using the codes read in Load.
        /// </summary>
        private class ITransition
        {
            public Guid TagID { get; set; }
            public double? TagValue { get; set; }
            public int LogicCondition { get; set; }
            public int Condition { get; set; }
            public string TagName { get; set; }
        }
        /// <summary>
        /// Directed edge between node IDs; either end can name an action, a transition or the start
        /// node.
        /// </summary>
        private class Connection
        {
            public Guid From { get; set; }
            public Guid To { get; set; }
        }
    }
}
