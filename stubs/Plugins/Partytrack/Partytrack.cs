// Stand-in for the Party Track SDK's Partytrack: tracking that sends nothing.
public static class Partytrack
{
    public static void start(int app_id, string app_key)
    {
    }

    public static void sendEvent(int event_id)
    {
    }

    public static void sendPayment(string item_name, int item_num, string item_price_currency, double item_price)
    {
    }
}
