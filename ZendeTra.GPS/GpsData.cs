/*
 * Public front for the GPS. It owns a serial reader, runs the reader's blocking loop on a
 * background thread, and turns each GGA or VTG sentence into an updated Position or Velocity,
 * raised through PositionChanged or VelocityChanged. Reader events are forwarded as GpsStarted,
 * GpsStopped and OnGpsError; change events and read errors fire on the read thread. StartGps
 * builds the reader on first use and starts the thread. StopGps aborts the thread, and the
 * reader's finally block then closes the port and clears the thread field so that StartGps can run
 * again.
 */
using System;
using System.Threading;


namespace ZendeTra.GPS
{
   using ZendeTra.GPS.NMEA;

   /// <summary>
   /// Provides abstracted access for obtaining GPS data.
   /// </summary>
   public class GpsData
   {
      // Events.
      public event GenericHandler GpsStarted;
      public event GenericHandler GpsStopped;
      public event GpsErrorHandler OnGpsError;
      public event PositionChangedHandler PositionChanged;
      public event VelocityChangedHandler VelocityChanged;
      // NMEA structures.
      private GPGGA mGPGGA = GPGGA.Empty;
      private GPVTG mGPVTG = GPVTG.Empty;
      // Members.
      BluetoothSerial mSerialPort;
      /// <summary>
      /// Blank instances at zero until the first matching sentence, when they are replaced by the
      /// parsers' own objects.
      /// </summary>
      Position mPosition;
      Velocity mVelocity;
      /// <summary>
      /// Thread running the reader's loop. It is null when no read is active and is cleared by
      /// mSerialPort_Stopped on that thread.
      /// </summary>
      Thread mGpsDataThread;

      /// <summary>
      /// Leaves the reader null, so GpsState reports Stopped until StartGps creates a reader from
      /// its arguments.
      /// </summary>
      public GpsData()
      {
         mPosition = new Position();
         mVelocity = new Velocity();
      }

      public GpsData( String comPort , Int32 baudRate )
      {
         try
         {
            mSerialPort = new BluetoothSerial(comPort, baudRate);
            mPosition = new Position();
            mVelocity = new Velocity();
            mSerialPort.DataReceived += new BluetoothSerial.DataReceivedHandler(mSerialPort_DataReceived);
            mSerialPort.Started += new BluetoothSerial.GenericHandler(mSerialPort_Started);
            mSerialPort.Stopped += new BluetoothSerial.GenericHandler(mSerialPort_Stopped);
            mSerialPort.OnError += new GpsErrorHandler(this.mSerialPort_OnError);
         }
         catch
         {
            // Any failure while creating the reader or wiring its events is replaced by this
            // exception.
            throw new Exception( "An error occurred during GPS initialization." );
         }
      }

      private void mSerialPort_OnError( Exception ex , string message )
      {
         if ( OnGpsError != null )
            OnGpsError( ex , message );
      }

      public DeviceState GpsState
      {
         get
         {
            if ( mSerialPort != null )
               return mSerialPort.State;
            else
               return DeviceState.Stopped;
         }
      }

      public String GpsStateString
      {
         get
         {
            if ( mSerialPort != null )
            {
               // Goes through the reader's State, so reading this property may close an idle open
               // port and raise GpsStopped.
               DeviceState state = mSerialPort.State;
               if ( state == DeviceState.Running )
                  return "Running";
               else
                  return "Stopped";
            }
            return "Stopped";
         }
      }

      public Position Position
      {
         get { return mPosition; }
      }

      public Velocity Velocity
      {
         get { return mVelocity; }
      }

      public void StartGps(String comPort, Int32 baudRate)
      {
         try
         {
            // Should not be called if it's not needed, but one cannot guarantee it.
            if (mSerialPort == null)
            {
               // The port and baud rate are used only when no reader exists yet; later calls keep
               // the first reader's settings.
               mSerialPort = new BluetoothSerial(comPort, baudRate);
               mSerialPort.DataReceived += new BluetoothSerial.DataReceivedHandler(mSerialPort_DataReceived);
               mSerialPort.Started += new BluetoothSerial.GenericHandler(mSerialPort_Started);
               mSerialPort.Stopped += new BluetoothSerial.GenericHandler(mSerialPort_Stopped);
               mSerialPort.OnError += new GpsErrorHandler( this.mSerialPort_OnError );
            }
            // Create new thread here and call BluetoothSerial read data. A read that StopGps
            // aborted may not have ended yet; the new read starts once it has, as its finally
            // block closes the port.
            if (mGpsDataThread == null || (mGpsDataThread.ThreadState & ThreadState.AbortRequested) != 0)
            {
               // Reached only when no read thread exists or the last one has an abort pending.
               // While a read is running, StartGps returns without starting a second thread.
               Thread stoppingThread = mGpsDataThread;
               mGpsDataThread = new Thread(delegate()
               {
                  if (stoppingThread != null)
                     stoppingThread.Join();
                  mSerialPort.StartRead();
               });
               // A background thread does not keep the process alive when it exits.
               mGpsDataThread.IsBackground = true;
               mGpsDataThread.Name = "GPS Data Thread";
               mGpsDataThread.Start();
            }
         }
         catch
         {
            // Clearing the reader lets the next StartGps build a new one from the arguments it is
            // given.
            mSerialPort = null;
            throw new Exception( "Unable to read GPS data. Check COM port settings and try again." );
         }

      }

      public void StopGps()
      {
         try
         {
            // Abort the read thread. The serial port is closed once reading stops.
            if (mGpsDataThread != null)
               mGpsDataThread.Abort();
         }
         catch
         {
            // Any exception from Abort is replaced by this one.
            throw new Exception("An error occured while stopping the GPS.");
         }
      }

      private void mSerialPort_Started()
      {
         if ( GpsStarted != null )
            this.GpsStarted();
      }

      private void mSerialPort_Stopped()
      {
         if ( GpsStopped != null )
            this.GpsStopped();

         // Clearing the thread lets a later StartGps start a new read; a read started after this
         // one was aborted is kept.
         if ( mGpsDataThread == Thread.CurrentThread )
            mGpsDataThread = null;
      }

      private void mSerialPort_DataReceived( String sentence )
      {
         try
         {
            // The reader has already filtered sentences down to GGA and VTG; the prefix chooses
            // the parser and the event to raise.
            if ( sentence.StartsWith( GPGGA.PREFIX ) )
            {
               mGPGGA.Update( sentence );
               mPosition = mGPGGA.Position;
               if ( PositionChanged != null )
                  PositionChanged( mPosition );
            }
            else if ( sentence.StartsWith( GPVTG.PREFIX ) )
            {
               mGPVTG.Update( sentence );
               mVelocity = mGPVTG.Velocity;
               if ( VelocityChanged != null )
                  VelocityChanged( mVelocity );
            }
         }
         catch ( ThreadAbortException )
         {
            // This thread was stopped by developer. Not an error.
         }
         catch ( Exception e )
         {
            // A malformed sentence, such as one with too few fields or a number that will not
            // parse, is reported and skipped, and the read loop goes on. Fields parsed before the
            // failure keep their new values.
            if ( OnGpsError != null )
               OnGpsError( e , "Error receiving GPS update." );
         }
      }
   }
}
