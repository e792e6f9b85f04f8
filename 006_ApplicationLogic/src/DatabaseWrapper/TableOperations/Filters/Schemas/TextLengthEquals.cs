/*
 * Text condition wrappers: three length comparisons, prefix tests and a regular-expression match.
 * Each constructor stores in the inherited _Condition the database-layer condition of the same
 * name, built from the column name and the comparison value. No argument is checked here.
 */
using DB_Sets = Database.Sets;
using DB_Filter = Database.TableOperations.Filters;
using DB_Filter_Schemas = Database.TableOperations.Filters.Schemas;

namespace ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
{
    public class TextLengthEquals : BaseCondition
    {
        public TextLengthEquals(string colName, int compValue)
        {
            _Condition = new DB_Filter_Schemas.TextLengthEquals(colName, compValue);
        }
    }

    /// <summary>
    /// Takes an int length like TextLengthEquals and wraps the negated database-layer condition.
    /// </summary>
    public class TextLengthEqualsNot : BaseCondition
    {
        public TextLengthEqualsNot(string colName, int compValue)
        {
            _Condition = new DB_Filter_Schemas.TextLengthEqualsNot(colName, compValue);
        }
    }

    /// <summary>
    /// The int is a length to compare against, not text.
    /// </summary>
    public class TextLongerThan : BaseCondition
    {
        public TextLongerThan(string colName, int compValue)
        {
            _Condition = new DB_Filter_Schemas.TextLongerThan(colName, compValue);
        }
    }

    /// <summary>
    /// Takes a pattern string rather than a length. It goes to the database layer unchanged, so an
    /// invalid pattern is not caught when the condition is built.
    /// </summary>
    public class TextMatchesRegex : BaseCondition
    {
        public TextMatchesRegex(string colName, string regex)
        {
            _Condition = new DB_Filter_Schemas.TextMatchesRegex(colName, regex);
        }
    }

    public class TextShorterThan : BaseCondition
    {
        public TextShorterThan(string colName, int compValue)
        {
            _Condition = new DB_Filter_Schemas.TextShorterThan(colName, compValue);
        }
    }

    /// <summary>
    /// Takes the prefix as a string and wraps the database layer's negated prefix condition.
    /// </summary>
    public class TextStartsNotWith : BaseCondition
    {
        public TextStartsNotWith(string colName, string compValue)
        {
            _Condition = new DB_Filter_Schemas.TextStartsNotWith(colName, compValue);
        }
    }

    public class TextStartsWith : BaseCondition
    {
        public TextStartsWith(string colName, string compValue)
        {
            _Condition = new DB_Filter_Schemas.TextStartsWith(colName, compValue);
        }
    }
} //ApplicationLogic.DatabaseWrapper.TableOperations.Filters.Schemas
