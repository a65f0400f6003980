using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml.Linq;
using SharedLibrary.Tool;

namespace DbEmbedded
{
    /// <summary>
    /// Elemento del database
    /// </summary>
    public class DbConstraint: IDbObject, System.IDisposable
    {
        /// <summary>
        /// Columns named by the KEYS children. The list is filled only for unique, primary and
        /// foreign constraints and stays empty for a check constraint.
        /// </summary>
        private List<DbColumn> _listDbColumn;

        /// <summary>
        /// Ritorna lo XML source
        /// </summary>
        public XElement		 XDbConstraint { get; private set; }
        /// <summary>
        /// Ritorna il database padre
        /// </summary>
        public DbRepository  RootDbRepository { get; private set; }
        /// <summary>
        /// Ritorna la tabella padre
        /// </summary>
        public DbTable       ParentDbTable { get; private set; }

        /// <summary>
        /// Ritorno l'indice nel vettore dello schema
        /// </summary>
        public long         Oid { get; private set; }
        /// <summary>
        /// Ritorna il nome dell'elemento
        /// </summary>
        public string       Name { get; private set; }

        /// <summary>
        /// Ritorna il tipo di vincolo
        /// </summary>
        public ConstraintTypeOption ConstraintType { get; private set; }
        /// <summary>
        /// Ritorna se i dati sono unici
        /// </summary>
        public bool         Unique { get; private set; }
        /// <summary>
        /// Ritorna se è una chiave primaria
        /// </summary>
        public bool         Primary { get; private set; }
        /// <summary>
        /// Ritorno il vincolo da referenziare
        /// </summary>
        public DbConstraint Reference { get; private set; }
        /// <summary>
        ///Ritorna il tipo di match
        /// </summary>
        public MatchOption  Match { get; private set; }
        /// <summary>
        /// Ritorna lo script da eseguire in eliminazione
        /// </summary>
        public string       OnDelete { get; private set; }
        /// <summary>
        /// Ritorna lo script da eseguire in modifica
        /// </summary>
        public string       OnUpdate { get; private set; }
        /// <summary>
        /// Ritorna i parametri di verifica
        /// </summary>
        public string       Check { get; private set; }
        /// <summary>
        /// Ritorna il commento
        /// </summary>
        public string       Comment { get; private set; }

        /// <summary>
        /// Rappresnta un vincolo
        /// </summary>
        /// <param name="xDbConstraint"></param>
        /// <param name="parentDbTable"></param>
        public DbConstraint(XElement xDbConstraint, DbTable parentDbTable)
        {
            // Both the element and the table are required. The table supplies the repository and
            // resolves the column names.
            if(xDbConstraint==null || parentDbTable==null)
            {
                GC.SuppressFinalize(this);
                throw new ArgumentNullException();
            }

            //Iposto il database di riferimento
            RootDbRepository = parentDbTable.RootDbRepository;
            //Assegno la tabella esterna
            ParentDbTable = parentDbTable;
            // If the table is disposed, this constraint is disposed with it. Dispose removes this
            // subscription.
            ParentDbTable.OnDisposed+=OnParentDbTableDisposed;

            //Assegno l'elemento corrente
            XDbConstraint = xDbConstraint;
            // The annotation lets code holding only the XElement find this object. Dispose removes
            // every DbConstraint annotation from the element.
            XDbConstraint.AddAnnotation(this);

            //Istanzio i vettori
            _listDbColumn = new List<DbColumn>();

            //Leggo l'indice numerico dell'elemento nel database: la lettura sarà sempre a 64 bit e mai superiore
            Oid = (long)XDbConstraint.Attribute("OID");

            //Assegno il nome
            Name = XDbConstraint.Attribute("name").Value;
            // This catches only an empty value; a missing name attribute already fails on the read
            // above.
            if(String.IsNullOrEmpty(Name))
            {
                //Il nome non può essere vuoto
                throw new ConstraintException();
            }

            //Leggo il tipo di vicolo
            switch(XDbConstraint.Name.LocalName)
            {
                // The element name decides the constraint type. Matching is exact and
                // case-sensitive, so "unique" is rejected.
                case "UNIQUE":
                    ConstraintType=ConstraintTypeOption.Unique;
                    Unique=true;
                    Primary=false;
                    break;

                case "PRIMARY":
                    ConstraintType=ConstraintTypeOption.Primary;
                    Unique=true;
                    Primary=true;
                    break;

                case "FOREIGN":
                    ConstraintType=ConstraintTypeOption.Foreign;
                    Unique=false;
                    Primary=false;
                    break;

                case "CHECK":
                    ConstraintType=ConstraintTypeOption.Check;
                    Unique=false;
                    Primary=false;
                    break;

                default:
                    // Any other element name is not a constraint.
                    throw new ConstraintException();
            }

            //Evito di averli impostati per errore su tutti i vincoli
            if(ConstraintType==ConstraintTypeOption.Unique ||
               ConstraintType==ConstraintTypeOption.Primary
              )
            {
                // The UNIQUE and PRIMARY attributes are forced to match the element name. Setting
                // them to null removes them from FOREIGN and CHECK elements.
                XDbConstraint.SetAttributeValue("UNIQUE", Unique);
                XDbConstraint.SetAttributeValue("PRIMARY", Primary);
            }
            else
            {
                XDbConstraint.SetAttributeValue("UNIQUE", null);
                XDbConstraint.SetAttributeValue("PRIMARY", null);
            }

            //Assegno il criterio di controllo
            if(ConstraintType==ConstraintTypeOption.Unique ||
               ConstraintType==ConstraintTypeOption.Primary ||
               ConstraintType==ConstraintTypeOption.Check
              )
            {
                // A missing CHECK attribute gives null. Foreign keys never read it, so their Check
                // stays null.
                Check = (string)XDbConstraint.Attribute("CHECK");
            }

            //Se è una chiave primaria, univoco o referenziata, leggo le colonne da verificare
            if(ConstraintType==ConstraintTypeOption.Unique ||
               ConstraintType==ConstraintTypeOption.Primary ||
               ConstraintType==ConstraintTypeOption.Foreign
              )
            {
                // Each KEYS child names one column, taken in document order.
                foreach(var nameColumn in XDbConstraint.Elements("KEYS").Select(
                    delegate(XElement xKeys)
                    {
                        return (string)xKeys.Attribute("name");
                    }))
                {
                    //Recupero la colonna
                    var dbColumn = parentDbTable.Column(nameColumn);
                    _listDbColumn.Add(dbColumn);
                }

                //Verifico la validità
                if(_listDbColumn.Count==0)
                {
                    // Unique, primary and foreign constraints need at least one column.
                    throw new ConstraintException();
                }
            }

            //Se è una chiave primaria, devo assegnarmi alle colonne referenziate
            if(ConstraintType==ConstraintTypeOption.Primary)
            {
                // Every column is checked before any is changed, so a rejected key leaves no
                // column marked. A column named twice in KEYS is rejected here as well.
                foreach(var dbColumn in _listDbColumn)
                {
                    if(dbColumn.XDbColumn.Attribute("PRIMARY_KEY")!=null ||
                       _listDbColumn.Count(c => c==dbColumn)>1)
                    {
                        throw new ConstraintException();
                    }
                }
                foreach(var dbColumn in _listDbColumn)
                {
                    // Primary key columns are forced to NOT NULL. If the column refuses the
                    // change, the constraint is rejected.
                    if(!dbColumn.NotNull)
                    {
                        if(!dbColumn.SetNotNull(true))
                        {
                            throw new ConstraintException();
                        }
                    }

                    // A column can belong to at most one primary key. The PRIMARY_KEY attribute
                    // written below marks ownership.
                    if(dbColumn.XDbColumn.Attribute("PRIMARY_KEY")!=null)
                    {
                        throw new ConstraintException();
                    }

                    //Aggiungo il riferimento alla chiave primaria corrente
                    dbColumn.XDbColumn.SetAttributeValue("PRIMARY_KEY", Oid);
                }
            }

            //Se è una chiave esterna, devo assegnarmi alle colonne referenziate
            if(ConstraintType==ConstraintTypeOption.Foreign)
            {
                //Leggo le impostazioni di integrità referenziali (in assenza vale FULL)
                var match = (string)XDbConstraint.Attribute("MATCH");
                // A missing MATCH counts as FULL, and any casing is accepted. For example,
                // "partial" is read as Partial. Constraints that are not foreign keys keep Match
                // at its default value, Full.
                var matchValue = match==null ? "FULL" : match.ToUpperInvariant();
                switch(matchValue)
                {
                    case "FULL":
                        Match=MatchOption.Full;
                        break;
                    
                    case "PARTIAL":
                        Match=MatchOption.Partial;
                        break;

                    case "SIMPLE":
                        Match=MatchOption.Simple;
                        break;

                    default:
                        // Only FULL, PARTIAL and SIMPLE are accepted.
                        throw new ConstraintException();
                }

                //Normalizzo il valore nella source
                if(match!=matchValue)
                {
                    // This rewrites the source in canonical form, so an absent attribute becomes
                    // MATCH="FULL" and "simple" becomes "SIMPLE".
                    XDbConstraint.SetAttributeValue("MATCH", matchValue);
                }
                
                OnDelete = (string)XDbConstraint.Attribute("ON_DELETE");
                // An empty ON_DELETE attribute is dropped from the source, but the property keeps
                // the empty string rather than null.
                if(OnDelete == String.Empty)
                {
                    XDbConstraint.SetAttributeValue("ON_DELETE", null);
                }

                OnUpdate = (string)XDbConstraint.Attribute("ON_UPDATE");
                // Same rule as ON_DELETE: the attribute is dropped, and the property stays an
                // empty string.
                if(OnUpdate == String.Empty)
                {
                    XDbConstraint.SetAttributeValue("ON_UPDATE", null);
                }

                // While the schema is still loading, the target constraint may not be built yet,
                // so the lookup waits for RepositoryLoaded; once loading is over the target must
                // already exist and is resolved at once.
                if(RootDbRepository.IsRepositoryLoaded==false)
                {
                    //Attendo il caricamento dello schema
                    RootDbRepository.RepositoryLoaded+=OnRepositoryLoaded;
                }
                else
                {
                    //La repository è caricata, attivo sull'elemento remoto l'evento di rimozione
                    SetReferenceRemovingEvent();
                }

                //Assegno il riferimento alle varie colonne
                foreach(var dbColumn in _listDbColumn)
                {
                    //Recupero il riferimento alle chiavi esterne della cella
                    var foreignKeys = dbColumn.XDbColumn.Attribute("FOREIGN_KEY");
                    // FOREIGN_KEY holds a space-separated list of the OIDs of every foreign key
                    // that uses the column. For example, a column with "12" gets "12 17" when
                    // constraint 17 is added.
                    if(foreignKeys==null)
                    {
                        //Primo foreign key
                        dbColumn.XDbColumn.SetAttributeValue("FOREIGN_KEY", Oid);
                    }
                    else
                    {
                        //Aggiunta foreign key
                        foreignKeys.SetValue(String.Format("{0} {1}", (string)foreignKeys, Oid));
                    }
                }
            }

            //Leggo il commento
            Comment = (string)XDbConstraint.Attribute("COMMENT");
        }

        private void OnRepositoryLoaded(object sender, EventArgs eventArgs)
        {
            // The subscription is used only once, so it is removed before resolving the reference.
            RootDbRepository.RepositoryLoaded-=OnRepositoryLoaded;

            //Attivo sull'elemento remoto l'evento di rimozione
            SetReferenceRemovingEvent();
        }

        private void SetReferenceRemovingEvent()
        {
            // A constraint disposed before the schema finished loading throws here instead of
            // subscribing.
            if(IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            //Recupero l'oggetto referenziato
            var oid = (long)XDbConstraint.Attribute("REFERENCES");
            // REFERENCES holds the OID of the target constraint. The cast throws if the attribute
            // is missing, and a non-constraint object gives null and is rejected below.
            Reference=ParentDbTable.ParentDbSchema.DbObject(oid) as DbConstraint;
            if(Reference==null)
            {
                throw new ConstraintException();
            }

            //Verifico la validità
            if(Reference.ConstraintType==ConstraintTypeOption.Foreign ||
               Reference.ConstraintType==ConstraintTypeOption.Check
               )
            {
                // A foreign key may only point at a unique or primary constraint.
                throw new ConstraintException();
            }

            //Attivo l'evento di rimozione sull'elemento remoto
            Reference.Removing+=OnDbReferenceRemoving;
        }

        /// <summary>
        /// Liberazione risorse
        /// </summary>
        ~DbConstraint()
        {
            // The finalizer calls Dispose, so the OnDisposing and OnDisposed handlers can run on
            // the finalizer thread.
            Dispose();
        }

        /// <summary>
        /// Notifica che si sta per liberare la risorsa
        /// </summary>
        public event EventHandler OnDisposing;
        /// <summary>
        /// Notifica che la risorsa è stat aliberata
        /// </summary>
        public event EventHandler OnDisposed;

        /// <summary>
        /// Ritorna se l'elemento è stato liberato
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Libera la memoria occupata dalla risorsa
        /// </summary>
        public void Dispose()
        {
            // Calling Dispose again does nothing, so the finalizer, the parent table and Remove
            // can all call it.
            if(IsDisposed==false)
            {
                //Notifico la cancellazione
                if(OnDisposing!=null)
                {
                    // OnDisposing runs while every field is still set, so handlers can still read
                    // the constraint.
                    OnDisposing(this, new EventArgs());
                }

                //Eseguo lo sgancio dalla tabella
                ParentDbTable.OnDisposed-=OnParentDbTableDisposed;

                //Sgancio gli eventi
                if(ConstraintType==ConstraintTypeOption.Foreign)
                {
                    // This undoes the Removing subscription made in SetReferenceRemovingEvent.
                    RootDbRepository.RepositoryLoaded-=OnRepositoryLoaded;
                    if(Reference!=null)
                    {
                        Reference.Removing-=OnDbReferenceRemoving;
                    }
                }

                //Libero i vettori
                _listDbColumn.Clear();

                //Libero gli oggetti
                XDbConstraint.RemoveAnnotations(typeof(DbConstraint));
                // After this point every public method that checks IsDisposed throws.
                XDbConstraint=null;
                RootDbRepository=null;
                ParentDbTable=null;
                Reference=null;
                _listDbColumn=null;

                //Confermo la cancellazione
                IsDisposed=true;

                //Notifico la cancellazione
                if(OnDisposed!=null)
                {
                    // OnDisposed runs after IsDisposed is true and the fields are cleared.
                    OnDisposed(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The constraint cannot outlive its table, so it is released along with it.
        /// </summary>
        private void OnParentDbTableDisposed(object sender, EventArgs  eventargs)
        {
            //Non ho altra scelta che deallocare l'oggetto corrente
            Dispose();
        }

        /// <summary>
        /// Notifica che si sta per eliminare la costrizione
        /// </summary>
        public event PropertyChangingCancelEventHandler Removing;

        /// <summary>
        /// Notifica che la costrizione è stata eliminata
        /// </summary>
        public event PropertyChangedEventHandler Removed;

        /// <summary>
        /// Elimina l'elemento
        /// </summary>
        public bool Remove()
        {
            if(IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            //Notifico la cancellazione
            if(Removing!=null)
            {
                // The Removing arguments carry no new value.
                var args=new PropertyChangingCancelEventArgs(null);
                Removing(this, args);
                // Any handler that sets Cancel stops the removal. Every foreign key that points at
                // this constraint subscribes OnDbReferenceRemoving, which always cancels, so a
                // unique or primary constraint cannot be removed while such a foreign key is still
                // alive.
                if(args.Cancel)
                {
                    //Operazione Annullata
                    return false;
                }
            }

            //Rimuovo l'elemento dallo schema
            XDbConstraint.Remove();

            //Notifico la cancellazione
            if(Removed!=null)
            {
                // Removed is raised after the element has left the XML, but before the column
                // attributes are cleaned up and before Dispose, so handlers still see a live
                // object.
                Removed(this, new PropertyChangedEventArgs(this));
            }

            //Elaborazioni di cambiamento stato
            if(ConstraintType==ConstraintTypeOption.Primary)
            {
                //Elimino i riferimenti alla chiave primaria
                foreach(var dbColumn in _listDbColumn)
                {
                    //Rimuovo il riferimento alla chiave primaria corrente
                    dbColumn.XDbColumn.SetAttributeValue("PRIMARY_KEY", null);
                }
            }

            //Se è una chiave esterna, rimuovo il riferimento dalle colonne
            if(ConstraintType==ConstraintTypeOption.Foreign)
            {
                //Aggiorno le colonne con il codice del vincolo
                foreach(var dbColumn in _listDbColumn)
                {
                    // This removes only the first occurrence of this Oid from the space-separated
                    // list. For example, "12 17" becomes "12", and a list of just "17" drops the
                    // attribute. The column must still list this Oid, because IndexOf returning -1
                    // makes RemoveAt throw.
                    var foreignKeys=new List<string>(((string)dbColumn.XDbColumn.Attribute("FOREIGN_KEY")).Split(' '));
                    foreignKeys.RemoveAt(foreignKeys.IndexOf(Oid.ToString()));

                    // When no OIDs are left, the attribute is removed instead of being left empty.
                    if(foreignKeys.Count==0)
                    {
                        dbColumn.XDbColumn.SetAttributeValue("FOREIGN_KEY", null);
                    }
                    else
                    {
                        dbColumn.XDbColumn.SetAttributeValue("FOREIGN_KEY", string.Join(" ",foreignKeys));
                    }
                }
            }

            //Libero l'elemento
            Dispose();

            //Elemento cancellato
            return true;
        }

        /// <summary>
        /// Notifica previa modifica del nome
        /// </summary>
        public event PropertyChangingCancelEventHandler NameChanging;

        /// <summary>
        /// Notifica avvenuta modifica del nome
        /// </summary>
        public event PropertyChangedEventHandler NameChanged;

        /// <summary>
        /// Imposta il nome corrente della costrizione
        /// </summary>
        /// <param name="name"></param>
        public bool SetName(string name)
        {
            if(IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            // An empty name is rejected, the same rule the constructor applies.
            if(String.IsNullOrEmpty(name))
            {
                throw new ArgumentException();
            }

            //Aggiorno se differente
            if(name!=Name)
            {
                //Notifico la modifica
                if(NameChanging!=null)
                {
                    var args=new PropertyChangingCancelEventArgs(name);
                    NameChanging(this, args);
                    if(args.Cancel)
                    {
                        //Operazione Annullata
                        return false;
                    }
                }

                //Notifica di cambiamento
                var argsChanging=new PropertyChangedEventArgs(Name);

                //Assegno il nuovo nome
                Name=name;

                //Aggiorno la source
                XDbConstraint.SetAttributeValue("name", Name);

                //Notifico la modifica
                if(NameChanged!=null)
                {
                    // The Changed handlers receive the old name, while the Changing handlers
                    // received the new one.
                    NameChanged(this, argsChanging);
                }
            }

            // It also returns true when the name is unchanged and no event is raised.
            return true;
        }

        //Impedisco la rimozione del vincolo referenziato
        private void OnDbReferenceRemoving(object sender, PropertyChangingCancelEventArgs args)
        {
            // This handler always vetoes the removal of the referenced constraint.
            if(IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            //Annullo la rimozione
            args.Cancel=true;
        }

        /// <summary>
        /// Notifica previa modifica dell'azione di cancellazione
        /// </summary>
        public event PropertyChangingCancelEventHandler OnDeleteChanging;

        /// <summary>
        /// Notifica avvenuta modifica dell'azione di cancellazione
        /// </summary>
        public event PropertyChangedEventHandler OnDeleteChanged;

        /// <summary>
        /// Imposta lo script di cancellazione
        /// </summary>
        public bool SetOnDelete(string script)
        {
            if(IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            // This setter cannot clear the script, because null and empty are rejected. An empty
            // value survives only when it is read from the source.
            if(String.IsNullOrEmpty(script))
            {
                throw new ArgumentException();
            }

            //Aggiorno se differente
            if(script!=OnDelete)
            {
                //Notifico la modifica
                if(OnDeleteChanging!=null)
                {
                    var args=new PropertyChangingCancelEventArgs(script);
                    OnDeleteChanging(this, args);
                    if(args.Cancel)
                    {
                        //Operazione Annullata
                        return false;
                    }
                }

                //Notifica di cambiamento
                var argsChanging=new PropertyChangedEventArgs(OnDelete);

                //Assegno lo script
                OnDelete=script;

                //Aggiorno la source
                XDbConstraint.SetAttributeValue("ON_DELETE", OnDelete);

                //Notifico la modifica
                if(OnDeleteChanged!=null)
                {
                    // The handlers receive the previous script, which may be null or empty.
                    OnDeleteChanged(this, argsChanging);
                }
            }

            return true;
        }

        /// <summary>
        /// Notifica previa modifica dell'azione di aggiornamento
        /// </summary>
        public event PropertyChangingCancelEventHandler OnUpdateChanging;

        /// <summary>
        /// Notifica avvenuta modifica dell'azione di aggiornamento
        /// </summary>
        public event PropertyChangedEventHandler OnUpdateChanged;

        /// <summary>
        /// Imposta lo script di aggiornamento
        /// </summary>
        public bool SetOnUpdate(string script)
        {
            if(IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            // This setter cannot clear the script, because null and empty are rejected.
            if(String.IsNullOrEmpty(script))
            {
                throw new ArgumentException();
            }

            //Aggiorno se differente
            if(script!=OnUpdate)
            {
                //Notifico la modifica
                if(OnUpdateChanging!=null)
                {
                    var args=new PropertyChangingCancelEventArgs(script);
                    OnUpdateChanging(this, args);
                    if(args.Cancel)
                    {
                        //Operazione Annullata
                        return false;
                    }
                }

                //Notifica di cambiamento
                var argsChanging=new PropertyChangedEventArgs(OnUpdate);

                //Assegno lo script
                OnUpdate=script;

                //Aggiorno la source
                XDbConstraint.SetAttributeValue("ON_UPDATE", OnUpdate);

                //Notifico la modifica
                if(OnUpdateChanged!=null)
                {
                    // The handlers receive the previous script, which may be null or empty.
                    OnUpdateChanged(this, argsChanging);
                }
            }

            return true;
        }

        /// <summary>
        /// Notifica previa modifica del commento
        /// </summary>
        public event PropertyChangingCancelEventHandler CommentChanging;

        /// <summary>
        /// Notifica avvenuta modifica del commento
        /// </summary>
        public event PropertyChangedEventHandler CommentChanged;

        /// <summary>
        /// Imposta il commento corrente
        /// </summary>
        /// <param name="comment"></param>
        public bool SetComment(string comment)
        {
            // Unlike the other setters, this one accepts null or empty. Null removes the COMMENT
            // attribute from the source.
            if(IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            //Aggiorno se differente
            if(comment!=Comment)
            {
                //Notifico la modifica
                if(CommentChanging!=null)
                {
                    var args=new PropertyChangingCancelEventArgs(comment);
                    CommentChanging(this, args);
                    if(args.Cancel)
                    {
                        //Operazione Annullata
                        return false;
                    }
                }

                //Notifica di cambiamento
                var argsChanging=new PropertyChangedEventArgs(Comment);

                //Assegno il nuovo commento
                Comment=comment;

                //Aggiorno la source
                XDbConstraint.SetAttributeValue("COMMENT", Comment);

                //Notifico la modifica
                if(CommentChanged!=null)
                {
                    // The handlers receive the previous comment.
                    CommentChanged(this, argsChanging);
                }
            }

            return true;
        }

        /// <summary>
        /// Descive un tipo di chiave
        /// </summary>
        public enum ConstraintTypeOption
        {
            /// <summary>
            /// Chiave univoca
            /// </summary>
            Unique,

            /// <summary>
            /// Chiave primaria
            /// </summary>
            Primary,

            /// <summary>
            /// Chiave esterna
            /// </summary>
            Foreign,
            
            /// <summary>
            /// Controllo colonna
            /// </summary>
            Check,
        }

        /// <summary>
        /// Specifica il tipo di corrispondenza fra valori di chiave
        /// </summary>
        public enum MatchOption
        {
            /// <summary>
            /// Soddisfa se le colonne padri sone uguali alle colonne figlie per tutti i valori non NUlL, e se le colonne padri hanno NULL
            /// diventa 'SIMPLE' quindi soddisfa se almeno una colonna padre è NULL quando almeno una colonna figlio è NULL
            /// </summary>
            Full,

            /// <summary>
            /// Soddisfa in genere se almeno una colonna padre è = NULL quando almeno una figlio è = NULL
            /// </summary>
            Partial,

            /// <summary>
            /// Soddisdfa se le colonne padri sono uguali a quelle figlie per ogni valore non NULL, OPPURE se ogni colonna padre è NULL
            /// Questopzione è implicito nell'SQL standard
            /// </summary>
            Simple,

            /// <summary>
            /// No MATCH given: the constraint takes FULL, as for a missing MATCH attribute
            /// </summary>
            None,
        }
    }
}
