/*
 * Holds one reading from a scale: weight, height, BMI and patient ID with their units, or only an
 * error code. The public value constructors take a ScaleUnits value, and setUnits turns it into a
 * WeightUnit and HeightUnit; a zero weight or height is marked NoWeight or NoHeight. The error
 * constructor skips that step. Properties are read-only, but the internal convertToUnits rewrites
 * values and units in place, and Clone gives a separate copy that keeps the original timestamp.
 * Equals compares values to three decimals, and the COM interface methods return the same
 * properties.
 */
using System;
using System.Runtime.InteropServices;


namespace TalveTro
{
    /// <summary>
    /// Immutable class representing a scale reading
    /// Gathered from the scale or from a historical record.
    /// 
    /// Tends to always be in units from the scale
    /// </summary>
    [ProgId("ScaleReading")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("DE2C77F8-88D5-4A5E-B7C1-AE5606560C05")]
    public class ScaleReading: ICOMScaleReading
    {
        /// <summary>
        /// Factors that convertToUnits multiplies by; for example, 100 lb becomes about 45.36 kg
        /// and 70 in becomes about 177.8 cm.
        /// </summary>
        const float CONVERT_LB_TO_KG = 0.45359236f;
        const float CONVERT_KG_TO_LB = 2.2046227f;
        const float CONVERT_IN_TO_CM = 2.540005f;
        const float CONVERT_CM_TO_IN = 0.3937f;
        #region Properties
        float _Weight = 0;
        float _Height = 0;
        /// <summary>
        /// Left at the zero value of ScaleErrors by every constructor except the error and cloning
        /// ones.
        /// </summary>
        ScaleErrors _error ;
        float _bmi = 0;
        string _patientID = null;
        WeightUnits _WeightUnit = WeightUnits.NoWeight;
        HeightUnits _HeightUnit = HeightUnits.NoHeight;
        /// <summary>
        /// Set when the object is constructed; Clone passes the old value, so a copy keeps its
        /// time.
        /// </summary>
        DateTime _Recieved = DateTime.Now;
        ScaleUnits _scaleUnits = ScaleUnits.ScaleSupplied;

        // for ERRORS from ScaleReader
        public ScaleReading(ScaleErrors error)
        {
            // Only the error is set. Units stay ScaleSupplied, WeightUnit NoWeight and HeightUnit
            // NoHeight, and setUnits isn't called, so nothing is thrown here.
            _error = error;
        }

        public ScaleReading(float weight, ScaleUnits unit)
        {
            _Weight = weight;
            // setUnits runs after the values are stored because it checks them for zero; it throws
            // ScaleException for ScaleSupplied.
            setUnits(unit);
        }
        public ScaleReading(string patientID, float weight, ScaleUnits unit) 
        {
            this._patientID = CleanPatientID(patientID);
            _Weight = weight;
            setUnits(unit);
        }
        public ScaleReading(string patientID, float weight, float height, float bmi, ScaleUnits unit) 
        {
            this._patientID = CleanPatientID(patientID);
            _Weight = weight;
            _Height = height;
            this._bmi = bmi;
            setUnits(unit);
        }
        /// <summary>
        /// Used internally for Cloning
        /// </summary>
        private ScaleReading(string patientID, float weight, WeightUnits weightUnit, 
            float height, HeightUnits heightUnit, float bmi, ScaleUnits unit, DateTime recieved, ScaleErrors error) 
        {
            // Copies fields as given, with no ID cleaning and no unit recalculation, so a clone
            // matches its source exactly.
            this._patientID = patientID;
            this._Weight = weight;
            this._WeightUnit = weightUnit;
            this._Height = height;
            this._HeightUnit = heightUnit;
            this._bmi = bmi;
            this._Recieved = recieved;
            this._error = error;
            this._scaleUnits = unit;
        }
        /// <summary>
        /// Returns null for an empty ID or one made only of zeros, such as "000"; "0120" is kept as
        /// it is, and null stays null.
        /// </summary>
        private string CleanPatientID(string chkPatientID)
        {
            if (chkPatientID != null && chkPatientID.Replace("0", String.Empty).Length == 0)
                return null;
            else
                return chkPatientID;
        }
        /// <summary>
        /// Converts in place and treats the values as being in the other system. A Metric target
        /// multiplies by the lb-to-kg and in-to-cm factors, and an Imperial target by the reverse
        /// ones, even when the current units are ScaleSupplied. Zero values are left untouched, so
        /// they keep NoWeight or NoHeight.
        /// </summary>
        internal void convertToUnits(ScaleUnits newUnits)
        {
            if (_scaleUnits == newUnits)
            {
                // no need to convert, exit out
                return;
            }
            // A ScaleSupplied target only relabels: values and their units stay, and _scaleUnits
            // becomes ScaleSupplied below.
            if (newUnits == ScaleUnits.ScaleSupplied)
            {
                // nothing to convert!
            }
            else
            {
                // need to convert
                if (_Weight != 0)
                {
                    if (newUnits == ScaleUnits.Metric)
                        _Weight = _Weight * CONVERT_LB_TO_KG;
                    else
                        _Weight = _Weight * CONVERT_KG_TO_LB;
                }
                if (_Height != 0)
                {
                    if (newUnits == ScaleUnits.Metric)
                        _Height = _Height * CONVERT_IN_TO_CM;
                    else
                        _Height = _Height * CONVERT_CM_TO_IN;
                }
                // Recomputes WeightUnit and HeightUnit for the new system after the values have
                // changed.
                setUnits(newUnits);
            }
            this._scaleUnits = newUnits;
        }
        /// <summary>
        /// Called internally
        /// </summary>
        /// <param name="unit"></param>
        private void setUnits(ScaleUnits unit)
        {
            this._scaleUnits = unit;
            // Any value other than Imperial or Metric, ScaleSupplied included, throws
            // ScaleException after _scaleUnits has already been set.
            switch (unit)
            {
                case ScaleUnits.Imperial:
                    if (_Weight == 0) this._WeightUnit = WeightUnits.NoWeight;
                    else this._WeightUnit = WeightUnits.Lb;
                    if (_Height == 0) this._HeightUnit = HeightUnits.NoHeight;
                    else this._HeightUnit = HeightUnits.In;
                    break;
                case ScaleUnits.Metric:
                    if (_Weight == 0) this._WeightUnit = WeightUnits.NoWeight;
                    else this._WeightUnit = WeightUnits.Kg;
                    if (_Height == 0) this._HeightUnit = HeightUnits.NoHeight;
                    else this._HeightUnit = HeightUnits.Cm;
                    break;
                default :
                    throw new ScaleException(string.Format("Invalid ScaleUnit {0}", unit));
            }
        }

        /// <summary>
        /// Weight - see WeightUnit for the units
        /// </summary>
        public float Weight
        {
            get
            {
                return _Weight;
            }
        }
        /// <summary>
        /// Units of the weight
        /// </summary>
        public WeightUnits WeightUnit
        {
            get
            {
                return _WeightUnit;
            }
        }
        /// <summary>
        /// Height - see HeightUnit for the height units
        /// </summary>
        public float Height
        {
            get
            {
                return _Height;
            }
        }
        public HeightUnits HeightUnit
        {
            get
            {
                return _HeightUnit;
            }
        }
        /// <summary>
        /// Patient ID
        /// </summary>
        public string PatientID
        {
            get
            {
                return _patientID;
            }
        }

        public float BMI
        {
            get
            {
                return _bmi;
            }
        }

        public ScaleErrors Error
        {
            get
            {
                return _error;
            }
        }
        /// <summary>
        /// When read locally, the timestamp of when this object was recieved
        /// </summary>
        public DateTime Recieved
        {
            get
            {
                return _Recieved;
            }
        }

        

        #endregion

        /// <summary>
        /// Weight, Height and BMI are scaled by 1000 and truncated to int, so 2.5 and 2.5004 match
        /// but 2.5 and 2.502 don't. Recieved and the ScaleUnits value are not compared.
        /// </summary>
        public override bool Equals(object obj) {
            ScaleReading sr = obj as ScaleReading;
            if ( sr != null &&
                (int) (sr.Weight*1000) == (int) (this.Weight * 1000) &&
                (int) (sr.Height*1000) == (int) (this.Height*1000) &&
                sr.PatientID == this.PatientID &&
                (int) (sr.BMI * 1000) == (int) (this.BMI * 1000) &&
                sr.Error == this.Error &&
                sr.WeightUnit == this.WeightUnit &&
                sr.HeightUnit == this.HeightUnit ) {

                return true;
            }
            return false;
        }
        /// <summary>
        /// The copy holds only value-type fields and a string, so convertToUnits on either object
        /// leaves the other unchanged.
        /// </summary>
        internal ScaleReading Clone()
        {
            return new ScaleReading(this._patientID,
                this._Weight, this._WeightUnit,
                this._Height, this._HeightUnit,
                this._bmi, this._scaleUnits, this._Recieved, this._error);
        }
        #region Additional COM interface methods

        /// <summary>
        /// Explicit COM methods that return the properties of the same names.
        /// </summary>
        string ICOMScaleReading.PatientID()
        {
            return PatientID;
        }

        float ICOMScaleReading.Weight()
        {
            return Weight;
        }

        WeightUnits ICOMScaleReading.WeightUnit()
        {
            return WeightUnit;
        }

        float ICOMScaleReading.Height()
        {
            return Height;
        }

        HeightUnits ICOMScaleReading.HeightUnit()
        {
            return HeightUnit;
        }

        float ICOMScaleReading.BMI()
        {
            return BMI;
        }

        DateTime ICOMScaleReading.Recieved()
        {
            return Recieved;
        }

        ScaleErrors ICOMScaleReading.Error()
        {
            return Error;
        }

        #endregion
    }
}
