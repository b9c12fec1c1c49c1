/* Stand-in for the native card-terminal library innovEFT.dll; it is not that library and drives
   no terminal. innovEFT_GUI answers with an XML reply built from the mode, the type and the
   request's <Amnt>, <CurrencyCode>, <POSReferenceNumber> and <TransactionTime> texts. */
#include <stdio.h>
#include <string.h>

#define RESPONSE_SIZE 15000

/* Copies the text between <name> and </name> in the request into out, or "" when it is missing. */
static void element_text(const char *request, const char *name, char *out, size_t size)
{
    char open[64], close[64];
    const char *start, *end;
    size_t length;

    snprintf(open, sizeof open, "<%s>", name);
    snprintf(close, sizeof close, "</%s>", name);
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
    char amount[1024], currency[1024], posReference[1024], transactionTime[1024];

    element_text(REQUEST_PARAMETERS, "Amnt", amount, sizeof amount);
    element_text(REQUEST_PARAMETERS, "CurrencyCode", currency, sizeof currency);
    element_text(REQUEST_PARAMETERS, "POSReferenceNumber", posReference, sizeof posReference);
    element_text(REQUEST_PARAMETERS, "TransactionTime", transactionTime, sizeof transactionTime);
    snprintf((char *)RESPONSE_PARAMETER, RESPONSE_SIZE,
             "<purchase-response><Mode>%d</Mode><Type>%d</Type><Amount>%s</Amount><CurrencyCode>%s</CurrencyCode>"
             "<POSReferenceNumber>%s</POSReferenceNumber><TransactionTime>%s</TransactionTime></purchase-response>",
             TRANSACTION_MODE, TRANSACTION_TYPE, amount, currency, posReference, transactionTime);
    return 0;
}
