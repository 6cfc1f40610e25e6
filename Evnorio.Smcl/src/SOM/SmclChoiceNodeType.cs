/*
 * Builds a choice node from its SMCL definition. The first element child is the switch, a simple
 * node whose vocabulary supplies the keys, and each later child is a case chosen by the keys in
 * its MEANVOC attribute. Children are built lazily, when Cases or Switch is first read. The
 * switch's vocabulary index is then narrowed to keys that have a case, and each state pairs the
 * switch with one case.
 */
using System;
using System.Collections;
using System.Xml;

namespace Evnorio.Smcl.SOM {
	public class SmclChoiceNodeType : SmclNodeType {
		SmclSimpleNodeType _Switch;
		Hashtable _Cases = new Hashtable();

		protected internal SmclChoiceNodeType (SmclNodeType parent, XmlElement smclDef, IdMapper xsdDefMap) : base(parent, smclDef, xsdDefMap) {
		}

		public Hashtable Cases {
			get {
				EnsureChildrenCreated();
				return _Cases;
			}
		}

		[Obsolete]
		public bool OwnSwitch {
			get {
				return Switch.Leader == null;
			}
		}

		public SmclSimpleNodeType Switch {
			get {
				EnsureChildrenCreated();
				return _Switch;
			}
		}

		protected override void CreateChildren() {
			SmclNodeType defaultCase = null;
			SmclNodeType node;
			object caseKey;
			string[] vocValues;
			XmlNodeList children = SmclDef.SelectNodes("*");
			// Only the element children are taken; the first of them is the switch.
			foreach (XmlElement child in children) {
				node = CreateNodeTypeObject(child);
				if (child == children[0]) {
					_Switch = (SmclSimpleNodeType)node;
					// A leader path may name another choice, in which case that choice's switch is
					// used. The resolved leader is recorded on this switch as an absolute path.
					if (this["LEADER"] != string.Empty) {
						SmclNodeType leader = (SmclNodeType)new SmclPath(this["LEADER"]).EvaluateRoot(this);
						if (leader is SmclChoiceNodeType) {
							leader = ((SmclChoiceNodeType)leader).Switch;
						} else if (!(leader is SmclSimpleNodeType)) {
							throw new SmclException("bad leader node type", this, leader.TypeName, leader);
						}
						_Switch.SetAttribute("LEADER", SmclPath.MakeAbsolute(leader).Expression);
					}
				} else {
					vocValues = node["MEANVOC"].Split('|');
					// Only the first entry is compared with DEFAULT, so any list that starts with
					// it marks the whole case as the default.
					if (vocValues[0] != "DEFAULT") {
						foreach (string value in vocValues) {
							// Keys are converted to the switch's value type so they match the
							// vocabulary index. Each key must exist there, and only one case may
							// claim it.
							caseKey = SmclNormFormats.XsdToClsType(value, _Switch.ValueType);
							if (! _Switch.Lookup.Index.ContainsKey(caseKey)) {
								throw new SmclException("unexisting vocabulary key", this, node, caseKey);
							}
							if (! _Cases.ContainsKey(caseKey)) {
								_Cases.Add(caseKey, node);
							} else {
								throw new SmclException("duplicate meanvoc", this, node, _Cases[caseKey], caseKey);
							}
						}
					} else if (defaultCase == null) {
						defaultCase = node;
					} else {
						throw new SmclException("duplicate meanvoc", this, node, defaultCase, vocValues[0]);
					}
				}
			}
			// Example: with index keys A, B and C, a case with MEANVOC "A|B" and a DEFAULT case, A
			// and B map to the first case and C maps to the default.
			if (defaultCase != null) {
				foreach (object key in _Switch.Lookup.Index.Keys) {
					if (! _Cases.ContainsKey(key)) {
						_Cases[key] = defaultCase;
					}
				}
			}
			ArrayList nodes = new ArrayList();
			nodes.Add(_Switch);
			nodes.AddRange(_Cases.Values);
			SetChildren(nodes);
			if (_Switch.Lookup == null) {
				throw new SmclException("choice switch missing or infinite", Name);
			}
			_Switch.Lookup.Index = SmclVocabularyAccessor.FilterHashtableKeys(_Switch.Lookup.Index, _Cases.Keys);
		}

		/// <summary>
		/// Reads the fields directly, so CreateChildren must already have run.
		/// </summary>
		protected internal override States GetAllStates() {
			States result = new States();
			foreach (SmclNodeType node in _Cases.Values) {
				result.Add(this, MakeStateIdentifier(_Switch, node));
			}
			return result;
		}

		/// <summary>
		/// A case child yields its own single state, the switch yields every state, and any other
		/// node gets null.
		/// </summary>
		protected internal override States GetCompatibleStates(SmclPathTreeNodeBase child) {
			if (_Cases.ContainsValue(child)) {
				States result = new States();
				result.Add(this, MakeStateIdentifier(_Switch, child));
				return result;
			} else if (child == _Switch) {
				return GetAllStates();
			} else {
				return null;
			}
		}
	} // SmclChoiceNodeType
} // Evnorio.Smcl.SOM
