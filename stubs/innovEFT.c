/* Stand-in for the native card-terminal library innovEFT.dll; it is not that library and drives
   no terminal. innovEFT_GUI answers with an XML reply, ended by a line break, built from the mode,
   the type, the request's TransactionInput ID and its <Amnt>, <CurrencyCode>, <POSReferenceNumber>
   and <TransactionTime> texts. */
#include <stdio.h>
#include <string.h>

#define RESPONSE_SIZE 15000

/* Copies the text between open and the next close in the request into out, or "" when it is missing. */
static void text_between(const char *request, const char *open, const char *close, char *out, size_t size)
{
    const char *start, *end;
    size_t length;

    out[0] = '\0';
    start = strstr(request, open);
    if (start == NULL)
        return;
    start += strlen(open);
    end = strstr(start, close);
    if (end == NULL)
        return;
    length = (size_t)(end - start);
    if (length >= size)
        length = size - 1;
    memcpy(out, start, length);
    out[length] = '\0';
}

int innovEFT_GUI(int TRANSACTION_MODE, int TRANSACTION_TYPE, const char *REQUEST_PARAMETERS, unsigned char *RESPONSE_PARAMETER)
{
    char transactionMode[1024], amount[1024], currency[1024], posReference[1024], transactionTime[1024];

    text_between(REQUEST_PARAMETERS, "<TransactionInput ID=\"", "\"", transactionMode, sizeof transactionMode);
    text_between(REQUEST_PARAMETERS, "<Amnt>", "</Amnt>", amount, sizeof amount);
    text_between(REQUEST_PARAMETERS, "<CurrencyCode>", "</CurrencyCode>", currency, sizeof currency);
    text_between(REQUEST_PARAMETERS, "<POSReferenceNumber>", "</POSReferenceNumber>", posReference, sizeof posReference);
    text_between(REQUEST_PARAMETERS, "<TransactionTime>", "</TransactionTime>", transactionTime, sizeof transactionTime);
    snprintf((char *)RESPONSE_PARAMETER, RESPONSE_SIZE,
             "<purchase-response><Mode>%d</Mode><Type>%d</Type><TransactionMode>%s</TransactionMode><Amount>%s</Amount><CurrencyCode>%s</CurrencyCode>"
             "<POSReferenceNumber>%s</POSReferenceNumber><TransactionTime>%s</TransactionTime></purchase-response>\n",
             TRANSACTION_MODE, TRANSACTION_TYPE, transactionMode, amount, currency, posReference, transactionTime);
    return 0;
}
