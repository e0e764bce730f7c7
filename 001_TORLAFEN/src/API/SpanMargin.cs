namespace TORLAFEN.API {
  using Data = TORLAFEN.Data;

  /// <summary>
  /// This class represents the standard SPAN&#0174; margin values for the account.
  /// </summary>
  public class SpanMargin {
    private Data.SpanMargin							m_margin;

    /// <summary>
    /// Starts with an empty margin for the account so the getters never see null before the first
    /// Update.
    /// </summary>
    internal SpanMargin(int accountID) {
      m_margin									= new Data.SpanMargin();
      m_margin.AccountID							= accountID;
    }

    /// <summary>
    /// Replaces the whole snapshot; a null margin would make both getters throw.
    /// </summary>
    internal void Update(Data.SpanMargin margin) {
      m_margin									= margin;
    }

    /// <summary>
    /// The initial margin.
    /// </summary>
    public double Initial							{ get { return m_margin.Initial; } }

    /// <summary>
    /// The maintenance margin.
    /// </summary>
    public double Maintenance						{ get { return m_margin.Maintenance; } }
  } // SpanMargin
} // TORLAFEN.API
