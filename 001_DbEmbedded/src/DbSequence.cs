/*
 * Wraps one sequence element of an XML-backed repository as a live object. The constructor reads
 * the element's attributes, writes back defaults for any that are missing, and checks the range.
 * Every setter follows the same path: refuse if disposed, do nothing if the value is unchanged,
 * let a Changing handler cancel, capture the old value, update the property and the XML attribute
 * together, then raise Changed with the old value. NextValue computes the following number from
 * Current, Increment, the bounds and Cycle without storing it. The object hooks its schema's
 * disposal and its owner's removal, and Dispose undoes both hooks.
 */
namespace DbEmbedded {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Xml.Linq;
    using DbEmbedded;
    using SharedLibrary.Tool;

    /// <summary>
    /// Each instance is attached to its XElement as an annotation, so code holding the element can
    /// reach the object; Dispose removes that link.
    /// </summary>
    public class DbSequence : IDbObject, System.IDisposable {
        /// <summary>
        /// Backing element. Each property has a matching attribute here, and the constructor and
        /// every setter write to it, so the XML follows the properties.
        /// </summary>
        public XElement XDbSequence { get; private set; }
        public DbRepository RootDbRepository { get; private set; }
        public DbSchema ParentDbSchema { get; private set; }
        public long Oid { get; private set; }
        public string Name { get; private set; }
        public DbRole Owner { get; private set; } // DbRole.OID
        /// <summary>
        /// Base from which NextValue adds Increment; NextValue itself does not advance it.
        /// </summary>
        public long Current { get; private set; }
        public long Start { get; private set; }
        public long MinValue { get; private set; }
        public long MaxValue { get; private set; }
        public long Increment { get; private set; }
        public bool Cycle { get; private set; }
        public string Comment { get; private set; }

        public DbSequence(XElement xDbSequence, DbSchema parentDbSchema) {
            if (xDbSequence == null || parentDbSchema == null) {
                // The object is half built at this point. Suppressing finalization keeps the
                // finalizer's Dispose from running against ParentDbSchema and XDbSequence, which
                // are still unset.
                GC.SuppressFinalize(this);
                throw new ArgumentNullException();
            }

            this.RootDbRepository = parentDbSchema.RootDbRepository;
            this.ParentDbSchema = parentDbSchema;
            // Lets the sequence dispose itself when its schema is disposed; Dispose removes this
            // handler again.
            this.ParentDbSchema.OnDisposed += new EventHandler(OnParentDbSchemaDisposed);

            this.XDbSequence = xDbSequence;
            // Links the element back to this object; Dispose takes it off with RemoveAnnotations.
            this.XDbSequence.AddAnnotation(this);
            // The explicit XAttribute cast throws if OID is missing or not a number.
            this.Oid = (long)this.XDbSequence.Attribute("OID");

            // A missing name attribute makes .Value throw before the empty check runs; an empty
            // name raises ConstraintException instead.
            this.Name = this.XDbSequence.Attribute("name").Value;
            if (string.IsNullOrEmpty(this.Name)) {
                throw new ConstraintException();
            }

            // OWNER must name a role that the repository can resolve; otherwise construction fails
            // with ConstraintException.
            Int64 ownRoleId = (Int64)this.XDbSequence.Attribute("OWNER");
            DbRole ownRole = this.RootDbRepository.Role(ownRoleId);
            if (ownRole == null) {
                throw new ConstraintException();
            }
            this.Owner = ownRole;
            // While this sequence holds the role, OnDbOwnerRemoving vetoes the role's removal.
            this.Owner.Removing += OnDbOwnerRemoving;

            // INCREMENT(상승, 기본:1), MINVALUE(최소, 기본:1), MAXVALUE(최대, 기본:9223372036854775807), CYCLE(순환여부, 기본:false)
            XAttribute xIncrement = this.XDbSequence.Attribute("INCREMENT");
            if (xIncrement == null) {
                this.Increment = 1;
                // Each default is written back to the element, so after construction the XML
                // carries every attribute explicitly.
                this.XDbSequence.SetAttributeValue("INCREMENT", this.Increment);
            } else {
                this.Increment = (long)xIncrement;
            }

            // The bound defaults depend on the sign of Increment, which is why Increment is read
            // first. Ascending sequences default to 1..long.MaxValue and descending ones to
            // long.MinValue..-1.
            XAttribute xMinValue = this.XDbSequence.Attribute("MINVALUE");
            if (xMinValue == null) {
                if (this.Increment < 0) {
                    this.MinValue = long.MinValue;
                } else {
                    this.MinValue = 1;
                }
                this.XDbSequence.SetAttributeValue("MINVALUE", this.MinValue);
            } else {
                this.MinValue = (long)xMinValue;
            }

            XAttribute xMaxValue = this.XDbSequence.Attribute("MAXVALUE");
            if (xMaxValue == null) {
                if (this.Increment < 0) {
                    this.MaxValue = -1;
                } else {
                    this.MaxValue = long.MaxValue;
                }
                this.XDbSequence.SetAttributeValue("MAXVALUE", this.MaxValue);
            } else {
                this.MaxValue = (long)xMaxValue;
            }

            // START defaults to the end the sequence begins from: MinValue when ascending and
            // MaxValue when descending. With defaults, a descending sequence therefore starts at
            // -1. Both bounds must already be settled at this point.
            XAttribute xStart = this.XDbSequence.Attribute("START");
            if (xStart == null) {
                if (this.Increment < 0) {
                    this.Start = this.MaxValue;
                } else {
                    this.Start = this.MinValue;
                }
                this.XDbSequence.SetAttributeValue("START", this.Start);
            } else {
                this.Start = (long)xStart;
            }

            XAttribute xCurrent = this.XDbSequence.Attribute("current");
            if (xCurrent == null) {
                this.Current = this.Start;
                // 최초 current 값 증가 시 오버프로우 방지
                if (this.Increment < 0 && this.Start >= long.MaxValue + this.Increment) {
                    this.Current += this.Increment;
                }
                if (this.Increment > 0 && this.Start <= long.MinValue + this.Increment) {
                    this.Current -= this.Increment;
                }
                this.XDbSequence.SetAttributeValue("current", this.Current);
            } else {
                // A stored current value is taken as is and is not range checked by the test
                // below.
                this.Current = (long)xCurrent;
            }

            // Runs after the defaults are filled in, so a partial element is judged with its
            // defaults: MinValue <= Start <= MaxValue must hold. Example: INCREMENT -1 with only
            // MINVALUE 5 gives a default MaxValue of -1, which is below 5, so construction throws.
            if (this.MaxValue < this.MinValue || this.Start < this.MinValue || this.MaxValue < this.Start) {
                throw new OverflowException(string.Format("Sequence '{0}', START, MINVALUE, MAXVALUE value overflow.", this.Name));
            }

            XAttribute xCycle = this.XDbSequence.Attribute("CYCLE");
            if (xCycle == null) {
                // Cycle keeps its default of false, and that value is written back.
                this.XDbSequence.SetAttributeValue("CYCLE", this.Cycle);
            } else {
                this.Cycle = (Boolean)xCycle;
            }

            // The string cast yields null when COMMENT is absent.
            this.Comment = (string)this.XDbSequence.Attribute("COMMENT");
        }

        /// <summary>
        /// Calls Dispose again even after an explicit Dispose; the IsDisposed guard turns the
        /// second call into a no-op.
        /// </summary>
        ~DbSequence() {
            this.Dispose();
        }

        public event EventHandler OnDisposing;

        public event EventHandler OnDisposed;

        public Boolean IsDisposed { get; private set; }

        /// <summary>
        /// OnDisposing fires while the object is still intact. The fields are then cleared and the
        /// event hooks undone, and OnDisposed fires last with IsDisposed already true.
        /// </summary>
        public void Dispose() {
            if (this.IsDisposed == false) {
                if (this.OnDisposing != null) {
                    this.OnDisposing(this, new EventArgs());
                }

                // A new delegate with the same target and method compares equal, so this removes
                // the handler added in the constructor.
                this.ParentDbSchema.OnDisposed -= new EventHandler(this.OnParentDbSchemaDisposed);
                // Only detaches the object; the element itself stays in the tree unless Remove has
                // already taken it out.
                this.XDbSequence.RemoveAnnotations(typeof(DbSequence));
                this.XDbSequence = null;
                this.RootDbRepository = null;
                this.ParentDbSchema = null;
                if (this.Owner != null) {
                    this.Owner.Removing -= OnDbOwnerRemoving;
                }
                this.Owner = null;

                this.IsDisposed = true;

                if (this.OnDisposed != null) {
                    this.OnDisposed(this, new EventArgs());
                }
            }
        }

        private void OnParentDbSchemaDisposed(Object sender, EventArgs eventargs) {
            this.Dispose();
        }

        public event PropertyChangingCancelEventHandler Removing;

        public event PropertyChangedEventHandler Removed;

        /// <summary>
        /// Removing handlers can veto, in which case nothing changes and false is returned.
        /// Otherwise the element leaves the XML tree, Removed is raised while the object is still
        /// usable, and only then is the object disposed.
        /// </summary>
        public Boolean Remove() {
            if (this.IsDisposed == true) throw new ApplicationException("Object Disposed");

            if (this.Removing != null) {
                // A removal has no new value, so null is passed.
                PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(null);
                this.Removing(this, args);
                if (args.Cancel == true) {
                    return false;
                }
            }

            this.XDbSequence.Remove();
            if (this.Removed != null) this.Removed(this, new PropertyChangedEventArgs(this));
            this.Dispose();

            return true;
        }

        public event PropertyChangingCancelEventHandler NameChanging;

        public event PropertyChangedEventHandler NameChanged;

        /// <summary>
        /// Only null or empty names are rejected here; any other naming rule has to come from
        /// NameChanging handlers. Setting the current name again returns true and raises no events.
        /// </summary>
        public Boolean SetName(String name) {
            if (this.IsDisposed == true) throw new ApplicationException("Object Disposed");

            if (String.IsNullOrEmpty(name)) throw new ArgumentException();
            if (name != this.Name) {
                if (this.NameChanging != null) {
                    PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(name);
                    this.NameChanging(this, args);
                    if (args.Cancel == true) return false;
                }
                PropertyChangedEventArgs args2 = new PropertyChangedEventArgs(this.Name);

                this.Name = name;
                this.XDbSequence.SetAttributeValue("name", this.Name);

                if (this.NameChanged != null) this.NameChanged(this, args2);
            }
            return true;
        }

        public event PropertyChangingCancelEventHandler OwnerChanging;

        public event PropertyChangedEventHandler OwnerChanged;

        public Boolean SetOwner(DbRole owner) {
            if (this.IsDisposed == true) throw new ApplicationException("Object Disposed");

            if (owner == null) throw new ArgumentNullException();
            // The new owner must come from the same repository.
            if (owner.RootDbRepository != this.RootDbRepository) throw new ArgumentException();
            // Owners are compared by Oid, so a different DbRole object with the same Oid counts as
            // unchanged.
            if (owner.Oid != this.Owner.Oid) {
                if (this.OwnerChanging != null) {
                    PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(owner);
                    this.OwnerChanging(this, args);
                    if (args.Cancel == true) return false;
                }
                PropertyChangedEventArgs args2 = new PropertyChangedEventArgs(this.Owner);

                // The removal veto moves with ownership: the old role can be removed again and the
                // new one is protected.
                this.Owner.Removing -= OnDbOwnerRemoving;
                this.Owner = owner;
                this.Owner.Removing += OnDbOwnerRemoving;
                this.XDbSequence.SetAttributeValue("OWNER", this.Owner.Oid);

                if (this.OwnerChanged != null) this.OwnerChanged(this, args2);
            }
            return true;
        }

        /// <summary>
        /// Cancels every removal of the owning role, so a role cannot be removed while it owns this
        /// sequence. SetOwner or Dispose must detach it first.
        /// </summary>
        private void OnDbOwnerRemoving(Object sender, PropertyChangingCancelEventArgs args) {
            if (this.IsDisposed == true) throw new ApplicationException("Object Disposed");

            args.Cancel = true;
        }

        public event PropertyChangingEventHandler CurrentChanging;

        public event PropertyChangedEventHandler CurrentChanged;

        /// <summary>
        /// CurrentChanging gets args that cannot be cancelled, so handlers learn of the change but
        /// cannot stop it. The method returns true in every case that does not throw.
        /// </summary>
        public Boolean SetCurrent(long current) {
            if (this.IsDisposed == true) throw new ApplicationException("Object Disposed");

            if (current != this.Current) {
                if (this.CurrentChanging != null) {
                    PropertyChangingEventArgs args = new PropertyChangingEventArgs(current);
                    this.CurrentChanging(this, args);
                }
                PropertyChangedEventArgs args2 = new PropertyChangedEventArgs(this.Current);

                this.Current = current;
                this.XDbSequence.SetAttributeValue("current", this.Current);

                if (this.CurrentChanged != null) this.CurrentChanged(this, args2);
            }
            return true;
        }

        /// <summary>
        /// Reads Current, Increment, the bounds and Cycle without changing any of them, so two
        /// calls in a row return the same value. Within this class, Current moves only through
        /// SetCurrent.
        /// </summary>
        public long NextValue() {
            if (this.IsDisposed == true) throw new ApplicationException("Object Disposed");

            long nextValue;
            try {
                // A long overflow of Current + Increment and a sum that leaves MinValue..MaxValue
                // both wrap when Cycle is set. Example: Current 10, Increment 1, MinValue 1,
                // MaxValue 10 gives 1.
                nextValue = checked(this.Current + this.Increment);
            } catch (OverflowException) {
                // Without Cycle the OverflowException reaches the caller. With Cycle the sequence
                // restarts at the end it began from, a value that then passes the range test
                // below.
                if (this.Cycle == true) {
                    if (Increment < 0) {
                        nextValue = this.MaxValue;
                    } else {
                        nextValue = this.MinValue;
                    }
                } else {
                    throw;
                }
            }
            // Example: Current 1, Increment -1, MinValue 1, MaxValue 10 gives 0, which is below
            // MinValue. With Cycle the result is 10; without it the call throws. With Increment 0,
            // Current is returned whenever it lies in range.
            if (nextValue < this.MinValue || this.MaxValue < nextValue) {
                if (this.Cycle == false) throw new OverflowException();
                nextValue = (Increment < 0) ? this.MaxValue : this.MinValue;
            }
            return nextValue;
        }

        public event PropertyChangingCancelEventHandler StartChanging;

        public event PropertyChangedEventHandler StartChanged;

        /// <summary>
        /// The range setters do not recheck the MinValue &lt;= Start &lt;= MaxValue rule that the
        /// constructor enforces. The element keeps whatever values are set, and a later
        /// construction from it throws if the rule fails.
        /// </summary>
        public Boolean SetStart(long start) {
            if (this.IsDisposed == true) throw new ApplicationException("Object Disposed");

            if (start != this.Start) {
                if (this.StartChanging != null) {
                    PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(start);
                    this.StartChanging(this, args);
                    if (args.Cancel == true) return false;
                }
                PropertyChangedEventArgs args2 = new PropertyChangedEventArgs(this.Start);

                this.Start = start;
                this.XDbSequence.SetAttributeValue("START", this.Start);

                if (this.StartChanged != null) this.StartChanged(this, args2);
            }
            return true;
        }

        public event PropertyChangingCancelEventHandler MinValueChanging;

        public event PropertyChangedEventHandler MinValueChanged;

        /// <summary>
        /// MinValue is both the lower bound NextValue checks and the value an ascending sequence
        /// wraps to.
        /// </summary>
        public Boolean SetMinValue(long minValue) {
            if (this.IsDisposed == true) throw new ApplicationException("Object Disposed");

            if (minValue != this.MinValue) {
                if (this.MinValueChanging != null) {
                    PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(minValue);
                    this.MinValueChanging(this, args);
                    if (args.Cancel == true) return false;
                }
                PropertyChangedEventArgs args2 = new PropertyChangedEventArgs(this.MinValue);

                this.MinValue = minValue;
                this.XDbSequence.SetAttributeValue("MINVALUE", this.MinValue);

                if (this.MinValueChanged != null) this.MinValueChanged(this, args2);
            }
            return true;
        }

        public event PropertyChangingCancelEventHandler MaxValueChanging;

        public event PropertyChangedEventHandler MaxValueChanged;

        /// <summary>
        /// MaxValue is both the upper bound NextValue checks and the value a descending sequence
        /// wraps to.
        /// </summary>
        public Boolean SetMaxValue(long maxValue) {
            if (this.IsDisposed == true) throw new ApplicationException("Object Disposed");

            if (maxValue != this.MaxValue) {
                if (this.MaxValueChanging != null) {
                    PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(maxValue);
                    this.MaxValueChanging(this, args);
                    if (args.Cancel == true) return false;
                }
                PropertyChangedEventArgs args2 = new PropertyChangedEventArgs(this.MaxValue);

                this.MaxValue = maxValue;
                this.XDbSequence.SetAttributeValue("MAXVALUE", this.MaxValue);

                if (this.MaxValueChanged != null) this.MaxValueChanged(this, args2);
            }
            return true;
        }

        public event PropertyChangingCancelEventHandler IncrementChanging;

        public event PropertyChangedEventHandler IncrementChanged;

        /// <summary>
        /// Flipping the sign of Increment flips which bound NextValue wraps to; the bounds and
        /// Start keep their values. An Increment of 0 makes NextValue return Current.
        /// </summary>
        public Boolean SetIncrement(long increment) {
            if (this.IsDisposed == true) throw new ApplicationException("Object Disposed");

            if (increment != this.Increment) {
                if (this.IncrementChanging != null) {
                    PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(increment);
                    this.IncrementChanging(this, args);
                    if (args.Cancel == true) return false;
                }
                PropertyChangedEventArgs args2 = new PropertyChangedEventArgs(this.Increment);

                this.Increment = increment;
                this.XDbSequence.SetAttributeValue("INCREMENT", this.Increment);

                if (this.IncrementChanged != null) this.IncrementChanged(this, args2);
            }
            return true;
        }

        public event PropertyChangingCancelEventHandler CycleChanging;

        public event PropertyChangedEventHandler CycleChanged;

        /// <summary>
        /// Stored as true or false, which the Boolean cast in the constructor reads back.
        /// </summary>
        public Boolean SetCycle(Boolean cycle) {
            if (this.IsDisposed == true) throw new ApplicationException("Object Disposed");

            if (cycle != this.Cycle) {
                if (this.CycleChanging != null) {
                    PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(cycle);
                    this.CycleChanging(this, args);
                    if (args.Cancel == true) return false;
                }
                PropertyChangedEventArgs args2 = new PropertyChangedEventArgs(this.Cycle);

                this.Cycle = cycle;
                this.XDbSequence.SetAttributeValue("CYCLE", this.Cycle);

                if (this.CycleChanged != null) this.CycleChanged(this, args2);
            }
            return true;
        }

        public event PropertyChangingCancelEventHandler CommentChanging;

        public event PropertyChangedEventHandler CommentChanged;

        /// <summary>
        /// Null is allowed: SetAttributeValue with a null value removes the COMMENT attribute, and
        /// the constructor then reads the comment back as null.
        /// </summary>
        public Boolean SetComment(String comment) {
            if (this.IsDisposed == true) throw new ApplicationException("Object Disposed");

            if (comment != this.Comment) {
                if (this.CommentChanging != null) {
                    PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(comment);
                    this.CommentChanging(this, args);
                    if (args.Cancel == true) return false;
                }
                PropertyChangedEventArgs args2 = new PropertyChangedEventArgs(this.Comment);

                this.Comment = comment;
                this.XDbSequence.SetAttributeValue("COMMENT", this.Comment);

                if (this.CommentChanged != null) this.CommentChanged(this, args2);
            }
            return true;
        }
    }
}
