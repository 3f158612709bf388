namespace muParser {

    #region ParserException
    /// <summary>
    /// Thrown by the parser.
    /// </summary>
    public class ParserException : System.Exception {
        /// <summary>
        /// The base constructor gets no message; the Message override below returns sMsg instead.
        /// </summary>
        public ParserException(string sExpr, string sMsg, int nPos, string sTok) {
            m_sExpr = sExpr;
            m_sTok = sTok;
            m_nPos = nPos;
            m_sMsg = sMsg;
        }

        #region Properties

        public string Expression {
            get { return m_sExpr; }
        }

        public override string Message {
            get { return m_sMsg; }
        }

        public string Token {
            get { return m_sTok; }
        }

        /// <summary>
        /// Index in the expression where parsing failed, read together with the token found there.
        /// </summary>
        public int Position {
            get { return m_nPos; }
        }
        #endregion

        #region Members
        string m_sMsg;                                  // iternal message string	
        string m_sExpr;                                 // expression causing the error
        string m_sTok;                                  // token at which the error occured
        int m_nPos;                                     // position of error within the expression	
        #endregion

    } // ParserException
    #endregion
}
