/*
 * Maps nine entity classes onto SQL Server views and tables for one EF Core context and supplies
 * the connection when the caller gave none. There are two ways to build the context. The
 * IConfiguration constructor leaves the options empty, so OnConfiguring reads the "Mp.Stats"
 * connection string. The options constructor hands in options that are normally already
 * configured, so OnConfiguring does nothing. OnModelCreating sets the collation, binds each entity
 * to its view or table, and sets lengths, column names and SQL types before calling
 * OnModelCreatingPartial. Only AzioniUL and ODL get keys; the other seven are keyless views that
 * EF reads without tracking.
 */
using NLog;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Configuration;

#nullable disable

namespace MP.Data.DatabaseModels
{
    public partial class MoonPro_STATSContext : DbContext
    {

        #region Proprietà
        // Logger (disponibile a livello di classe)
        private static Logger Log = LogManager.GetCurrentClassLogger();
        
        // Proprietà private
        private IConfiguration _configuration;
        #endregion Proprietà

        #region Costruttori
        /// <summary>
        /// Calls the base constructor without options, so EF later calls OnConfiguring with an
        /// unconfigured builder and the connection string comes from this configuration.
        /// </summary>
        public MoonPro_STATSContext(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// The options are passed to DbContext. When they already name a provider, IsConfigured is
        /// true and the configuration lookup is skipped.
        /// </summary>
        public MoonPro_STATSContext(DbContextOptions<MoonPro_STATSContext> options)
            : base(options)
        {
        }
        #endregion Costruttori

        #region Collezioni
        /// <summary>
        /// Each set is bound to a view or table by its entity class in OnModelCreating, not by the
        /// property name. For example, DbSetScarti reads v_UI_RS.
        /// </summary>
        public virtual DbSet<Macchine> DbSetMacchine { get; set; }
        public virtual DbSet<AnagArticoli> DbSetArticoli { get; set; }
        public virtual DbSet<ODL> DbSetODL { get; set; }
        public virtual DbSet<DdbTurni> DbSetDdbTurni { get; set; }
        public virtual DbSet<TurniOee> DbSetTurniOee { get; set; }
        public virtual DbSet<AzioniUL> DbSetAzioniUL { get; set; }
        public virtual DbSet<UserActionLog> DbSetUserLog { get; set; }
        public virtual DbSet<ResScarti> DbSetScarti { get; set; }
        public virtual DbSet<ResControlli> DbSetControlli { get; set; }
        #endregion Collezioni

        #region Metodi Override
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Skips this step whenever the options already name a provider, so options passed in
            // are never overwritten.
            if (!optionsBuilder.IsConfigured)
            {
                // GetConnectionString reads the Mp.Stats entry under the ConnectionStrings section
                // of the configuration.
                string connectionString = _configuration.GetConnectionString("Mp.Stats");
                optionsBuilder.UseSqlServer(connectionString);
            }
        }

        /// <summary>
        /// EF builds the model once and caches it per context type. Changes here apply to every
        /// instance and affect how queries are written, not the data in the views.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // CI_AS means string comparisons ignore case but respect accents.
            modelBuilder.HasAnnotation("Relational:Collation", "SQL_Latin1_General_CP1_CI_AS");

            modelBuilder.Entity<TurniOee>(entity =>
            {
                // Keyless entities are never tracked, so SaveChanges cannot insert or update rows
                // read from this view.
                entity.HasNoKey();

                entity.ToView("v_UI_OEE_Turni");

                entity.Property(e => e.ClasseTempo).HasMaxLength(50);

                entity.Property(e => e.CodArticolo)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.CodMacchina).HasMaxLength(50);

                // Declares the column as SQL datetime instead of EF's default datetime2 for
                // DateTime.
                entity.Property(e => e.DataRif).HasColumnType("datetime");

                entity.Property(e => e.DescArticolo).HasMaxLength(250);

                entity.Property(e => e.IdxMacchina)
                    .IsRequired()
                    .HasMaxLength(50);

                // The view column starts with a lowercase t. Without this mapping EF would look
                // for TotPeriodo.
                entity.Property(e => e.TotPeriodo).HasColumnName("totPeriodo");

                // Turno is capped at 5 characters and must not be null.
                entity.Property(e => e.Turno)
                    .IsRequired()
                    .HasMaxLength(5);
            });

            modelBuilder.Entity<AnagArticoli>(entity =>
            {
                // AnagArticoli rows carry no key, so identical rows are returned as separate
                // objects.
                entity.HasNoKey();

                entity.ToView("v_UI_AnagArticoli");

                // With nullable reference types disabled, strings default to optional. IsRequired
                // marks these four columns as NOT NULL in the model.
                entity.Property(e => e.CodArticolo)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.DescArticolo)
                    .IsRequired()
                    .HasMaxLength(250);

                entity.Property(e => e.Disegno)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.Tipo)
                    .IsRequired()
                    .HasMaxLength(50);
            });

            modelBuilder.Entity<Macchine>(entity =>
            {
                entity.HasNoKey();

                // Only IdxMacchina is required here. CodMacchina, Descrizione and Nome may come
                // back null.
                entity.ToView("v_UI_Macchine");

                entity.Property(e => e.CodMacchina).HasMaxLength(50);

                entity.Property(e => e.Descrizione).HasMaxLength(50);

                entity.Property(e => e.IdxMacchina)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.Nome).HasMaxLength(50);
            });

            modelBuilder.Entity<DdbTurni>(entity =>
            {
                entity.HasNoKey();

                // Maps the same kind of turn data as v_UI_OEE_Turni but at state level. DurataMin
                // on the entity is kept out of this mapping by NotMapped.
                entity.ToView("v_UI_DDB_Turni");

                entity.Property(e => e.ClasseTempo).HasMaxLength(50);

                entity.Property(e => e.CodArticolo)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.CodMacchina).HasMaxLength(50);

                entity.Property(e => e.DataRif).HasColumnType("datetime");

                entity.Property(e => e.DataTurnoFine).HasColumnType("datetime");

                entity.Property(e => e.DataTurnoInizio).HasColumnType("datetime");

                entity.Property(e => e.Descrizione).HasMaxLength(50);

                entity.Property(e => e.FinePeriodo).HasColumnType("datetime");

                entity.Property(e => e.FineStato).HasColumnType("datetime");

                entity.Property(e => e.IdxMacchina)
                    .IsRequired()
                    .HasMaxLength(50);

                // Maps the property to the IdxODL column. The same rename is repeated for
                // ResScarti, ResControlli and UserActionLog.
                entity.Property(e => e.IdxOdl).HasColumnName("IdxODL");

                entity.Property(e => e.InizioPeriodo).HasColumnType("datetime");

                entity.Property(e => e.InizioStato).HasColumnType("datetime");

                entity.Property(e => e.KeyRichiesta).HasMaxLength(50);

                // The view exposes the column in lowercase, so the name must be given explicitly.
                entity.Property(e => e.Pallet)
                    .HasMaxLength(20)
                    .HasColumnName("pallet");

                // decimal(18, 8) keeps 8 digits after the point, so a cycle time such as
                // 12.34567891 is stored with no rounding.
                entity.Property(e => e.TempoCicloBase).HasColumnType("decimal(18, 8)");

                entity.Property(e => e.Turno)
                    .IsRequired()
                    .HasMaxLength(5);
            });

            modelBuilder.Entity<AzioniUL>(entity =>
            {
                // Azione is the primary key, which makes AzioniUL one of the two tracked, writable
                // entities here.
                entity.HasKey(e => e.Azione);

                // AzioniUL is mapped to a table rather than a view, so EF can write to it.
                entity.ToTable("AAUL");

                // When an inserted row leaves Azione null, EF omits the column and the database
                // fills in 'ND'. Two such inserts would both get the key 'ND'.
                entity.Property(e => e.Azione).HasMaxLength(50).HasDefaultValueSql("('ND')")
                    .HasComment("Azione dell'operatore");

                // Class and Descrizione default to an empty string on insert, which satisfies NOT
                // NULL when the caller leaves them unset.
                entity.Property(e => e.Class).IsRequired().HasDefaultValueSql("('')").HasMaxLength(50);

                entity.Property(e => e.Descrizione).IsRequired().HasDefaultValueSql("('')").HasMaxLength(50);
            });

            modelBuilder.Entity<ResScarti>(entity =>
            {
                entity.HasNoKey();

                // ResScarti reads the reject records, including Causale and the operator's Nome
                // and Cognome, from the v_UI_RS view.
                entity.ToView("v_UI_RS");

                entity.Property(e => e.Causale)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.CodArticolo)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.CodMacchina).HasMaxLength(50);

                entity.Property(e => e.Cognome)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.DataOraRif).HasColumnType("datetime");

                entity.Property(e => e.Descrizione)
                    .IsRequired()
                    .HasMaxLength(250);

                entity.Property(e => e.IdxMacchina)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.IdxOdl).HasColumnName("IdxODL");

                entity.Property(e => e.KeyRichiesta)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.Nome)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.Note)
                    .IsRequired()
                    .HasMaxLength(250);
            });

            modelBuilder.Entity<ResControlli>(entity =>
            {
                entity.HasNoKey();

                // The view name vRC breaks the v_UI_ prefix pattern used by the other views, so it
                // must be kept exactly as written.
                entity.ToView("vRC");

                entity.Property(e => e.CodArticolo)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.DataOra).HasColumnType("datetime");

                // The column is spelled EsitoOK, while the property is EsitoOk.
                entity.Property(e => e.EsitoOk).HasColumnName("EsitoOK");

                // Marks IdxControllo as generated by the database on insert. Since this entity is
                // a keyless view, EF only reads it.
                entity.Property(e => e.IdxControllo).ValueGeneratedOnAdd();

                entity.Property(e => e.IdxMacchina)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.IdxOdl).HasColumnName("IdxODL");

                entity.Property(e => e.Note)
                    .IsRequired()
                    .HasMaxLength(250);
            });

            modelBuilder.Entity<UserActionLog>(entity =>
            {
                entity.HasNoKey();

                // UserActionLog reads operator actions from v_UI_UL. Writes to the AAUL action
                // list go through AzioniUL instead.
                entity.ToView("v_UI_UL");

                entity.Property(e => e.Azione)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.CodArticolo)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.CodMacchina).HasMaxLength(50);

                entity.Property(e => e.Cognome)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.DataOraRif).HasColumnType("datetime");

                entity.Property(e => e.IdxMacchina)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.IdxOdl).HasColumnName("IdxODL");

                entity.Property(e => e.KeyRichiesta)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.Nome)
                    .IsRequired()
                    .HasMaxLength(50);

                // Qta uses 8 decimal places, like TempoCicloBase and TCAssegnato.
                entity.Property(e => e.Qta).HasColumnType("decimal(18, 8)");

                entity.Property(e => e.Valore)
                    .IsRequired()
                    .HasMaxLength(250);
            });

            modelBuilder.Entity<ODL>(entity =>
            {
                // The key constraint is named PK_ODL_1, which matters only when EF generates the
                // schema.
                entity.HasKey(e => e.IdxOdl)
                    .HasName("PK_ODL_1");

                entity.ToTable("ODL");

                // ValueGeneratedNever means the caller must set IdxOdl before adding an ODL. EF
                // sends the value as given and does not expect the database to create it.
                entity.Property(e => e.IdxOdl)
                    .ValueGeneratedNever()
                    .HasColumnName("IdxODL");

                entity.Property(e => e.CodArticolo)
                    .IsRequired()
                    .HasMaxLength(50);

                // No length is set, so this string keeps the provider's default size. The ''
                // default applies when the value is left null on insert.
                entity.Property(e => e.CodArticoloParent)
                    .IsRequired()
                    .HasDefaultValueSql("('')");

                entity.Property(e => e.DataFine).HasColumnType("datetime");

                entity.Property(e => e.DataInizio).HasColumnType("datetime");

                entity.Property(e => e.DueDate).HasColumnType("datetime");

                entity.Property(e => e.IdxMacchina).HasMaxLength(50);

                entity.Property(e => e.KeyRichiesta)
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasComment("Chiave: ordine esterno o KIT");

                // Like KeyRichiesta, it holds an external order or KIT key. When left null it
                // defaults to an empty string.
                entity.Property(e => e.KeyRichiestaParent)
                    .IsRequired()
                    .HasDefaultValueSql("('')")
                    .HasComment("Chiave: ordine esterno o KIT");

                // PzPallet defaults to 1 when the database fills it on insert.
                entity.Property(e => e.PzPallet).HasDefaultValueSql("((1))");

                // The property Tcassegnato maps to the TCAssegnato column with 8 decimal places.
                entity.Property(e => e.Tcassegnato)
                    .HasColumnType("decimal(18, 8)")
                    .HasColumnName("TCAssegnato");
            });

            // Runs last, so a partial class implementing this hook can add to or override any
            // mapping above.
            OnModelCreatingPartial(modelBuilder);
        }

        /// <summary>
        /// If no partial class implements this method, C# removes both the declaration and the
        /// call.
        /// </summary>
        partial void OnModelCreatingPartial(ModelBuilder modelBuilder);
        #endregion Metodi Override
    }
}
