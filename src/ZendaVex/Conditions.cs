/*
 * Keeps the ambient temperature, pressure and humidity and an R correction, starting from fixed
 * defaults, and saves or loads them through the shared Serializer. The Min, Max and delta
 * constants are not applied by the setters here, so any value can be stored.
 */
namespace ZendaVex
{
    public class Conditions
    {
        public const float TemperatuteMin = 18;
        public const float TemperatuteMax = 28;
        public const float HumidityMin = 0;
        public const float HumidityMax = 80;
        public const float PressureMin = 84;
        public const float PressureMax = 106;
        public const float RCorrectionDelta = 0.1F;

        public const float DefaultTemperatute = 24.2F;
        public const float DefaultHumidity = 29F;
        public const float DefaultPressure = 101.99F;
        public const float DefaultRCorrection = 0;

        float _temperatute;
        float _pressure;
        float _humidity;
        float _rcorrection;

        public Conditions()
        {
            _temperatute = DefaultTemperatute;
            _pressure = DefaultPressure;
            _humidity = DefaultHumidity;
            _rcorrection = DefaultRCorrection;
        }

        public float Temperatute
        {
            get { return _temperatute; }
            set { _temperatute = value; }
        }

        public float Pressure
        {
            get { return _pressure;}
            set { _pressure = value;}
        }

        public float Humidity
        {
            get { return _humidity;}
            set { _humidity = value;}
        }

        public float RCorrection
        {
            get { return _rcorrection; }
            set { _rcorrection = value; }
        }

        /// <summary>
        /// Copies field by field, so src must not be null and the two objects stay independent
        /// afterwards.
        /// </summary>
        public void CopyFrom(Conditions src)
        {
            _temperatute = src._temperatute;
            _pressure = src._pressure;
            _humidity = src._humidity;
            _rcorrection = src._rcorrection;
        }

        /// <summary>
        /// The object Serializer returns is cast to Conditions, so a result of another type throws
        /// InvalidCastException.
        /// </summary>
        public static Conditions Load(string filename)
        {
            return (Conditions)CommonNamespace.Serializer.Load(typeof(Conditions), filename);
        }

        public bool Save(string filename)
        {
            return CommonNamespace.Serializer.Save(this, filename);
        }

        /// <summary>
        /// Uses exact float equality and returns true only when all four values match; 24.2 against
        /// 24.20001 counts as different.
        /// </summary>
        public bool IsEquals(Conditions cmp)
        {
            int errors = 0;

            if( _temperatute != cmp._temperatute) errors++;
            if( _pressure != cmp._pressure) errors++;
            if( _humidity != cmp._humidity) errors++;
            if( _rcorrection != cmp._rcorrection) errors++;

            return errors == 0;
        }




    }//Conditions
}
